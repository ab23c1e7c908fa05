using System;

namespace Welnevel.Ted.Editor.Authentication
{
    /// <summary>
    /// An OAuth bearer token as the login service issues it (read by BearerTokenJsonConverter).
    /// </summary>
    public class BearerToken
    {
        public string AccessToken { get; set; }

        public string TokenType { get; set; }

        public DateTime Issued { get; set; }

        public DateTime Expires { get; set; }
    }
}
