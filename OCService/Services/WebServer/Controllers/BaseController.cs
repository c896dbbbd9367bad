/*
 * Base class for the Web API controllers. It gives them access to the data store, mapper and VxSdk
 * services, and helpers for query strings and the cookie sign-in. ChallengeWebUser is the
 * authentication gate. A request that already has a cookie principal passes straight through.
 * Otherwise Basic credentials from the Authorization header are checked against the VxSdk host,
 * and a successful check issues the cookie. A failed check yields a 401 response that asks the
 * client for credentials.
 */
using NLog;
using OCCommon.Extensions;
using OCCommon.Services.VxSdk;
using OCCommon.Services.VxSdk.Types;
using OCCommon.Types;
using OCService.Services.DataStore;
using OCService.Services.Mapper;
using OCService.Services.WebServer.Types;
using Const = OCService.Services.WebServer.Types.Const;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using Prism.Ioc;

namespace OCService.Services.WebServer.Controllers
{
    public abstract class BaseController : ApiController
    {

        #region Privates

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Protected

        /// <summary>
        /// These properties resolve from the container on every access instead of caching. For
        /// types registered as singletons in the bootstrapper, each access returns the same
        /// instance.
        /// </summary>
        protected IDataStoreWrapperSvc Wrapper => ContainerLocator.Container.Resolve<IDataStoreWrapperSvc>();

        protected IVxSdkSvc VxSdk => ContainerLocator.Container.Resolve<IVxSdkSvc>();

        protected IDataStoreSvc DataStore => ContainerLocator.Container.Resolve<IDataStoreSvc>();

        protected IMapperSvc Mapper => ContainerLocator.Container.Resolve<IMapperSvc>();

        protected string GetQueryParameter(string key)
        {
            return Request.GetOwinContext().Request.Query.Get(key);
        }

        protected void SignIn(string username)
        {
            // The scheme must match the cookie middleware's AuthenticationType set in Startup, or
            // the identity would not be written to the auth cookie.
            var identity = new ClaimsIdentity(new List<Claim> { new Claim(ClaimTypes.Name, username) },
                Const.ApplicationCookie);

            Request.GetOwinContext().Authentication.SignIn(identity);
        }

        protected void SignOut()
        {
            Request.GetOwinContext().Authentication.SignOut(Const.ApplicationCookie);
        }

        protected ClaimsPrincipal GetUser()
        {
            return Request.GetOwinContext().Authentication.User;
        }

        /// <summary>
        /// Returns (true, an empty message) when the caller is authenticated, and (false, a 401
        /// response to send back) otherwise.
        /// </summary>
        protected async Task<(bool, HttpResponseMessage)> ChallengeWebUser()
        {
            var retn = false;

            var usrMsg = new HttpResponseMessage();

            // An existing cookie principal skips the credential check entirely.
            retn = GetUser() != null;

            if (retn)
            {
                return (retn, usrMsg);
            }

            try
            {
                var username = "";
                var password = "";

                var authHeader = this.Request.Headers.Authorization;

                if (authHeader != null)
                {
                    if (authHeader.Parameter.IsValid())
                    {
                        var str = Utils.Base64Decode(authHeader.Parameter);
                        // The split happens at the first colon only, so "bob:pa:ss" gives username
                        // "bob" and password "pa:ss". With no colon at all, lst[1] throws, and the
                        // catch turns that into a 401.
                        var lst = str.Split(new[] { ':' }, 2);

                        username = lst[0];
                        password = lst[1];
                    }
                }


                if (username.IsValid() && password.IsValid())
                {
                    // Only the credentials come from the request; host and port come from the
                    // configured VxSdk connection, and the port falls back to 443 when none is
                    // known.
                    var info = new VxInfo
                    {
                        Host = VxSdk.Info?.Host,
                        Port = VxSdk.Info?.Port ?? 443,
                        Username = username,
                        Password = password,
                    };

                    (retn, username) = await VxSdk.CanAuthenticate(info);
                }

                if (retn)
                {
                    SignIn(username);
                }
                else
                {
                    usrMsg.StatusCode = HttpStatusCode.Unauthorized;
                    // This header makes browsers show a Basic login prompt for the
                    // OccupancyCounting realm.
                    usrMsg.Headers.Add(Const.HeaderWwwAuthenticate, Const.HeaderWwwAuthenticateRealm);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while ChallengeWebUser");
                usrMsg.StatusCode = HttpStatusCode.Unauthorized;
                usrMsg.Headers.Add(Const.HeaderWwwAuthenticate, Const.HeaderWwwAuthenticateRealm);
            }

            return (retn, usrMsg);
        }

        #endregion
    }
}
