/*
 * Exposes the signed-in user of the current thread's principal as bindable properties through a
 * single shared instance.
 */
using System.Linq.Expressions;
using System.Threading;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Authentication;

namespace Welnevel.Ted.Editor.Helpers
{
	public sealed class UserHelper : BindableBase
    {
        private static UserHelper _instance;

        private UserHelper()
        {
	        
        }

        /// <summary>
        /// The instance is created on first access.
        /// </summary>
        public static UserHelper Instance => _instance ?? (_instance = new UserHelper());

        /// <summary>
        /// Zda je někdo přihlášen
        /// </summary>
        public bool IsAuthenticated => Thread.CurrentPrincipal.Identity.IsAuthenticated;

        /// <summary>
        /// Id uživatele z db
        /// </summary>
        public int? GetLoggedUserId => ((TedPrincipal) Thread.CurrentPrincipal).Identity.UserId;

		/// <summary>
		/// Login uživatele
		/// </summary>
		public string LoggedUserName => Thread.CurrentPrincipal.Identity.Name;

		/// <summary>
		/// Jméno a Příjmení uživatele
		/// </summary>
		public string LoggedUserFullName => ((TedPrincipal) Thread.CurrentPrincipal).Identity.FullName;
        
        /// <summary>
        /// Each property reads Thread.CurrentPrincipal on every get, so bindings see a new
        /// principal only after this method raises the change notifications.
        /// </summary>
        public void RefreshProperties()
        {
            RaisePropertyChanged(() => IsAuthenticated);
            RaisePropertyChanged(() => GetLoggedUserId);
            RaisePropertyChanged(() => LoggedUserName);
            RaisePropertyChanged(() => LoggedUserFullName);
        }
	}
}
