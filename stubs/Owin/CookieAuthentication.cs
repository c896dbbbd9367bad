// Stands for Microsoft.Owin.Security.Cookies: a signed cookie carries the signed-in user's name and expiry;
// it gives the request its user, is renewed past half its life when sliding, and is cleared on sign-out.
using System;
using System.Globalization;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        public string AuthenticationType { get; set; }

        public bool SlidingExpiration { get; set; }

        public TimeSpan ExpireTimeSpan { get; set; } = TimeSpan.FromDays(14);

        public string CookieName { get; set; }
    }
}

namespace Owin
{
    public static class CookieAuthenticationExtensions
    {
        /// <summary>
        /// The signing key is drawn fresh at each start, so cookies from an earlier run no longer
        /// validate, and the ticket carries only the user's name.
        /// </summary>
        private static readonly HMACSHA256 Signer = new HMACSHA256(Guid.NewGuid().ToByteArray());

        private static string Sign(string data)
        {
            lock (Signer) return BitConverter.ToString(Signer.ComputeHash(Encoding.UTF8.GetBytes(data))).Replace("-", "");
        }

        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            return app.Use((ctx, next) =>
            {
                void SetCookie(string value, DateTime expires) => ctx.Response.Headers.Set("Set-Cookie",
                    $"{options.CookieName}={value}; path=/; expires={expires.ToString("R", CultureInfo.InvariantCulture)}; HttpOnly");

                void Issue(string name)
                {
                    var expires = DateTime.UtcNow + options.ExpireTimeSpan;
                    var data = expires.Ticks + "." + Uri.EscapeDataString(name);
                    SetCookie(Sign(data) + "." + data, expires);
                }

                var parts = ctx.Request.Listener.Cookies[options.CookieName]?.Value.Split(new[] { '.' }, 3);
                if (parts?.Length == 3 && Sign(parts[1] + "." + parts[2]) == parts[0] &&
                    long.TryParse(parts[1], out var ticks) && ticks > DateTime.UtcNow.Ticks)
                {
                    var name = Uri.UnescapeDataString(parts[2]);
                    // The rebuilt identity holds just one name claim; other claims given at
                    // sign-in are not kept.
                    ctx.Authentication.User = new ClaimsPrincipal(new ClaimsIdentity(
                        new[] { new Claim(ClaimTypes.Name, name) }, options.AuthenticationType));
                    if (options.SlidingExpiration && ticks - DateTime.UtcNow.Ticks < options.ExpireTimeSpan.Ticks / 2)
                        Issue(name);
                }

                ctx.Authentication.SignedIn += identity =>
                {
                    if (identity.AuthenticationType == options.AuthenticationType) Issue(identity.Name);
                };
                ctx.Authentication.SignedOut += type =>
                {
                    if (type == options.AuthenticationType) SetCookie("", new DateTime(1970, 1, 1));
                };
                return next();
            });
        }
    }
}
