/*
 * Renders HTML pages for the web UI instead of JSON. Each action first calls ChallengeWebUser and
 * returns its response unchanged when the user is not authorized. Otherwise it fills that same
 * response with a template file from Const.HtmlDir, whose [[...]] placeholders are replaced by
 * plain string substitution. GetRegions lists enrolled regions as links to the region page, and
 * GetRegion fills in a region's id, name and the two images to show. Any exception, including a
 * missing template file, yields a bare 500 response.
 */
using NLog;
using OCCommon.Extensions;
using OCCommon.Services.WebServer.Types.Requests;
using OCService.Services.DataStore.Types.Entities;
using OCService.Services.ServiceMgr.Types;
using OCService.Services.WebServer.Types;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace OCService.Services.WebServer.Controllers
{
	[RoutePrefix("web")]
	public class WebController : BaseController
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		public WebController() { }

		[Route("regions"), HttpGet]
		public async System.Threading.Tasks.Task<HttpResponseMessage> GetRegions()
		{
			HttpResponseMessage response = null;
			try
			{
				bool auth;
				(auth, response) = await ChallengeWebUser();
				// On success the response from ChallengeWebUser is reused and gets its content
				// below, so it must not be null then.
				if (!auth)
				{
					return response;
				}

				var list = await DataStore.GetEnrolledRegions();
				var sb = new StringBuilder();
				sb.AppendLine("<table>");
				foreach(var region in list)
				{
					sb.AppendLine("<tr>");
					sb.AppendLine("<td>");
					sb.AppendLine("<img src=\"/web/images/region.png\" height=\"30\" />");
					sb.AppendLine("</td>");
					sb.AppendLine("<td width=\"5\" />");
					sb.AppendLine("<td>");
					// Region names are HTML-encoded before going into the markup; the id is
					// inserted as-is into the link query.
					sb.AppendLine($"<a href=\"/web/region/?region_id={region.Id}\">{WebUtility.HtmlEncode(region.Name)}</a>");
					sb.AppendLine("</td>");
					sb.AppendLine("</tr>");
				}
				sb.AppendLine("</table>");

				// The template is read from disk on every request.
				var content = File.ReadAllText(Path.Combine(Const.HtmlDir, "template-regions.html"));

				content = content.Replace("[[TITLE]]", "Select a Region");
				content = content.Replace("[[REGIONS]]", sb.ToString());

				response.Content = new StringContent(content);
				response.Content.Headers.ContentType = new MediaTypeHeaderValue(Const.MimeHtml);
			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while GetRegions");
				response = new HttpResponseMessage(HttpStatusCode.InternalServerError);
			}
			return response;
		}

		[Route("region"), HttpGet]
		public async System.Threading.Tasks.Task<HttpResponseMessage> GetRegion([ModelBinder(typeof(JsonModelBinder))] OccupancyLogReq request)
		{
			HttpResponseMessage response = null;
			try
			{
				bool auth;
				(auth, response) = await ChallengeWebUser();
				if (!auth)
				{
					return response;
				}

				if (!request.IsValid())
				{
					Log.Debug("Unable to GetRegion, request is invalid");
					// Validation failures return new messages, so the challenge response is
					// dropped.
					return new HttpResponseMessage(HttpStatusCode.BadRequest);
				}

				var region = await DataStore.GetRegion(request.RegionId.Value);
				if (region == null)
				{
					return new HttpResponseMessage(HttpStatusCode.NotFound);
				}

				var rootUrl = "/web/images/";
				var overDef = "wait.png";
				var underDef = "come-in.png";

				// true asks for the over image and false for the under image. Only the file name
				// of a valid path is kept and served from /web/images/, so a path ending in
				// custom.png becomes /web/images/custom.png. An invalid path falls back to
				// wait.png or come-in.png.
				var overPath = ServiceActionHandler.GetImagePath(request.RegionId.Value, true);
				var underPath = ServiceActionHandler.GetImagePath(request.RegionId.Value, false);

				overPath = rootUrl + (overPath.IsValid() ? Path.GetFileName(overPath) : overDef);
				underPath = rootUrl + (underPath.IsValid() ? Path.GetFileName(underPath) : underDef);


				var content = File.ReadAllText(Path.Combine(Const.HtmlDir, "template-region.html"));
				content = content.Replace("[[REGION_ID]]", region.Id.ToString());
				content = content.Replace("[[TITLE]]", WebUtility.HtmlEncode(region.Name));
				content = content.Replace("[[UNDER_IMAGE]]", underPath);
				content = content.Replace("[[OVER_IMAGE]]", overPath);

				response.Content = new StringContent(content);
				response.Content.Headers.ContentType = new MediaTypeHeaderValue(Const.MimeHtml);

			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while GetRegion");
				response = new HttpResponseMessage(HttpStatusCode.InternalServerError);
			}
			return response;
		}


	}
}
