/*
 * Handles sign-in for the web API: Login checks the supplied username, password or auth token with
 * VxSdk.CanAuthenticate and, on success, calls SignIn with the username that call returns. Any
 * failure or exception ends in Logout and a 401, me reads the Name claim of the caller's identity,
 * and logout always answers 200.
 */
using Microsoft.Owin.Security;
using Newtonsoft.Json;
using NLog;
using OCCommon.Extensions;
using OCCommon.Services.VxSdk.Types;
using OCCommon.Services.WebServer.Types;
using OCCommon.Services.WebServer.Types.Requests;
using OCCommon.Services.WebServer.Types.Responses;
using OCService.Services.DataStore.Types.Entities;
using OCService.Services.WebServer.Types;
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace OCService.Services.WebServer.Controllers
{
	[RoutePrefix("api/auth")]
	public class AuthController : BaseController
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		public AuthController() { }

		[Route("me"), HttpGet, Authorize]
		[ResponseType(typeof(UserResp))]
		public Task<IHttpActionResult> GetLoggedInUser()
		{
			var user = GetUser();
			var resp = new UserResp { Username = user.FindFirst(ClaimTypes.Name).Value };
			return Task.FromResult<IHttpActionResult>(Ok(resp));
		}

		[Route("login"), HttpPost]
		public async Task<IHttpActionResult> Login([FromBody] LoginReq request)
		{
			// Stays 401 unless CanAuthenticate succeeds and SignIn returns without throwing.
			IHttpActionResult result = Unauthorized();
			var success = false;

			if (!request.IsValid())
			{
				Log.Debug("Login request is not valid");
				return BadRequest();
			}

			try
			{
				// The port falls back to 443 when the stored Vx info or its port is null.
				var vxInfo = new VxInfo
				{
					Host = VxSdk.Info?.Host,
					Port = VxSdk.Info?.Port ?? 443,
					Username = request.Username,
					Password = request.Password,
					AuthToken = request.AuthToken,
				};

				(success, request.Username) = await VxSdk.CanAuthenticate(vxInfo);
				
				// SignIn gets the username returned by CanAuthenticate, which replaced the one the
				// client sent.
				if (success)
				{
					SignIn(request.Username);
					result = Ok();
				}


			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while Login");
			}	

			if (!success)
			{
				await Logout();
			}

			return result;
		}

		
		[Route("logout"), HttpGet]
		public Task<IHttpActionResult> Logout()
		{
			// SignOut errors are only logged, so the caller still gets 200.
			try
			{
				SignOut();
			}
			catch(Exception e)
			{
				Log.Error(e, "Threw while Logout");
			}

			return Task.FromResult<IHttpActionResult>(Ok());
		}
	}
}
