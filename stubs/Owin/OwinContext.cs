// Stands for Microsoft.Owin (OwinContext, PathString, the request's query) and Microsoft.Owin.Security (the
// authentication manager: the request's user, sign-in and sign-out).
using System;
using System.Collections.Specialized;
using System.Net;
using System.Security.Claims;

namespace Microsoft.Owin
{
    public class OwinContext
    {
        internal OwinContext(HttpListenerContext c)
        {
            Request = new OwinRequest(c.Request);
            Response = c.Response;
        }

        public OwinRequest Request { get; }

        /// <summary>
        /// The response is the HttpListener's own response object, not an OWIN response
        /// abstraction, so middleware writes status, headers and body straight to the listener.
        /// </summary>
        public HttpListenerResponse Response { get; }

        public Security.AuthenticationManager Authentication { get; } = new Security.AuthenticationManager();
    }

    public class OwinRequest
    {
        internal OwinRequest(HttpListenerRequest request) => Listener = request;

        internal HttpListenerRequest Listener { get; }

        public NameValueCollection Query => Listener.QueryString;
    }

    public struct PathString
    {
        public PathString(string value) => Value = value;

        public string Value { get; }
    }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationManager
    {
        internal event Action<ClaimsIdentity> SignedIn;

        internal event Action<string> SignedOut;

        public ClaimsPrincipal User { get; set; }

        public void SignIn(params ClaimsIdentity[] identities)
        {
            foreach (var identity in identities) SignedIn?.Invoke(identity);
        }

        public void SignOut(params string[] authenticationTypes)
        {
            foreach (var type in authenticationTypes) SignedOut?.Invoke(type);
        }
    }
}
