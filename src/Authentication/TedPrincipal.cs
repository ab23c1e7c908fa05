using System.Security.Principal;

namespace Welnevel.Ted.Editor.Authentication
{
    /// <summary>
    /// The logged-in user, set as Thread.CurrentPrincipal; its identity carries the user's
    /// database id and full name.
    /// </summary>
    public class TedPrincipal : IPrincipal
    {
        public TedPrincipal(TedIdentity identity)
        {
            Identity = identity;
        }

        public TedIdentity Identity { get; private set; }

        IIdentity IPrincipal.Identity => Identity;

        /// <summary>
        /// The program asks for no roles, so none are kept.
        /// </summary>
        public bool IsInRole(string role)
        {
            return false;
        }
    }

    public class TedIdentity : IIdentity
    {
        public TedIdentity(string name, int? userId, string fullName)
        {
            Name = name;
            UserId = userId;
            FullName = fullName;
        }

        public string Name { get; private set; }

        public int? UserId { get; private set; }

        public string FullName { get; private set; }

        public string AuthenticationType => "Bearer";

        /// <summary>
        /// Only a named user counts as logged in.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrEmpty(Name);
    }
}
