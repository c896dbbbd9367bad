/*
 * Extends WebClient so cookies persist across requests: each request it creates gets the current
 * CookieContainer, so cookies from one response go out with later requests until ClearCookies
 * swaps in an empty container.
 */
using System.Net;

namespace OCPlugin.Types
{
    internal class CookieAwareWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; private set; }

        public bool HasCookies => CookieContainer.Count > 0;

        public CookieAwareWebClient()
        {
            ClearCookies();
        }

        public void ClearHeaders()
        {
            Headers.Clear();
        }

        public void ClearCookies()
        {
            CookieContainer = new CookieContainer();
        }

        protected override WebRequest GetWebRequest(System.Uri uri)
        {
            var request = base.GetWebRequest(uri);
            if (request is HttpWebRequest httpFormattedRequest)
            {
                httpFormattedRequest.CookieContainer = CookieContainer;
            }

            return request;
        }
    }
}
