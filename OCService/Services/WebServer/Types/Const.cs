/*
 * Shared constants for the embedded web server: cookie and authentication names, HTTP header names
 * and values, the listening URI pattern and port, and the HTML directories. The port is read once
 * from application settings, the first time the class is used.
 */
using OCCommon.Services.VxSdk;
using OCCommon.Types;

namespace OCService.Services.WebServer.Types
{
    internal class Const
    {
        /// <summary>
        /// The same string links the cookie middleware in Startup to SignIn and SignOut in
        /// BaseController.
        /// </summary>
        public const string ApplicationCookie = "ApplicationCookie";
        
        public const string Title = "Occupancy Counter API";

        public static readonly ushort WebAppPort = Properties.Settings.Default.WebAppPort;
        
        public const string BaseUriFmt = "http://+:{0}/";

        public const string MimeHtml = "text/html";
        
        public static readonly string HtmlDir = System.IO.Path.Combine(Utils.BaseDir(), "Services", "WebServer", "Html");
        
        public static readonly string HtmlImageDir = System.IO.Path.Combine(HtmlDir, "images");
        
        public const string VxAuthenticationType = "VxAuthenticationType";

        public const string CookieName = "auth_token";

        public const string HeaderWwwAuthenticate = "WWW-Authenticate";

        public const string HeaderWwwAuthenticateRealm = "Basic realm=\"OccupancyCounting\"";

        public const string HeaderAuthorization = "Authorization";
        
        public const string HeaderAuthorizationMethod = "Basic ";
        
        public const string HeaderContentType = "Content-Type";
        
        public const string HeaderValueOctetStream = "application/octet-stream";
    }
}
