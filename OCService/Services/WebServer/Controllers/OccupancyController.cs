/*
 * Serves occupancy history over the authorized api/occupancy routes: requests arrive through
 * JsonModelBinder and are checked with IsValid, then read from DataStore and converted to response
 * types with the shared Mapper. GetLogs returns the logs for a region between a start and an end
 * time, while GetLog returns one log for a region. DataStore or mapping exceptions are logged and
 * become 500.
 */
using NLog;
using OCCommon.Extensions;
using OCCommon.Services.WebServer.Types;
using OCCommon.Services.WebServer.Types.Requests;
using OCCommon.Services.WebServer.Types.Responses;
using OCService.Services.DataStore.Types.Entities;
using OCService.Services.WebServer.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ModelBinding;

namespace OCService.Services.WebServer.Controllers
{
	[RoutePrefix("api/occupancy"), Authorize]
	public class OccupancyController : BaseController
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		public OccupancyController() { }

		[Route("logs"), HttpGet]
		[ResponseType(typeof(IEnumerable<OccupancyLogResp>))]
		public async System.Threading.Tasks.Task<IHttpActionResult> GetLogs([ModelBinder(typeof(JsonModelBinder))] OccupancyLogsReq request)
		{
			var resp = Enumerable.Empty<OccupancyLogResp>();
			if (!request.IsValid())
			{
				Log.Debug("Unable to GetLogs, request is invalid");
				return BadRequest();
			}

			try
			{ 
				// RegionId, StartTime and EndTime are read with .Value; if any is null here, the
				// resulting InvalidOperationException lands in the catch and becomes 500.
				var list = await DataStore.GetOccupancyLogs(request.RegionId.Value, request.StartTime.Value, request.EndTime.Value);
				resp = Mapper.Mapper.Map<IEnumerable<OccupancyLogResp>>(list);
			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while GetLogs");
				return InternalServerError();
			}
			return Ok(resp);
		}

		[Route("log"), HttpGet]
		[ResponseType(typeof(OccupancyLogResp))]
		public async System.Threading.Tasks.Task<IHttpActionResult> GetLog([ModelBinder(typeof(JsonModelBinder))] OccupancyLogReq request)
		{
			OccupancyLogResp resp = null;
			try
			{
				// An invalid request answers 404 here, not 400 as in GetLogs.
				if (!request.IsValid())
				{
					Log.Debug("Unable to GetLog, request is invalid");
					return NotFound();
				}

				var log = await DataStore.GetOccupancyLog(request.RegionId.Value);
				// A region with no stored log is reported as 404.
				if (log == null)
				{
					return NotFound();
				}

				resp = Mapper.Mapper.Map<OccupancyLogResp>(log);
			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while GetLogs");
				return InternalServerError();
			}
			return Ok(resp);
		}

	}
}
