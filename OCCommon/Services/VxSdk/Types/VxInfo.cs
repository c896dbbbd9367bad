/*
 * Connection settings for the VxSdk service, with a validity check over its fields.
 */
using OCCommon.Extensions;

namespace OCCommon.Services.VxSdk.Types
{
    public class VxInfo
    {
        public string Host { get; set; }
        public ushort Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AuthToken { get; set; }
        
        /// <summary>
        /// Needs a host and a non-zero port plus either both username and password or an auth
        /// token. For example, a token with a host and port 443 passes, and port 0 fails whatever
        /// else is set.
        /// </summary>
        public bool IsValid =>
            (Host.IsValid() &&
             Port != 0) &&
            ((Username.IsValid() && Password.IsValid()) ||
             AuthToken.IsValid());
    }
}
