using OCCommon.Extensions;

namespace OCPlugin.Services.InfoStore.Types
{
    /// <summary>
    /// The service's endpoint with the credentials the plugin logs in with, as the info store keeps it.
    /// </summary>
    internal class OCEndpointInfo : OCApi.Types.OCEndpointInfo
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string AuthToken { get; set; }

        public bool AuthValid => AuthToken.IsValid();

        /// <summary>
        /// Needs a host, plus either a token or both a username and a password.
        /// </summary>
        public bool IsValid => Host.IsValid() && (AuthValid || (Username.IsValid() && Password.IsValid()));
    }
}
