/*
 * Exposes enrolled regions and edits their current occupancy log over the authorized api/regions
 * routes. Reads go straight to DataStore and are mapped to RegionResp. Writes first load the
 * region's existing log from DataStore, build a new OccupancyLogItem from it, and hand that to
 * Wrapper.AddUpdateOccupancyLog. Each write needs a log to exist already, answering 404 otherwise,
 * and treats a null result from Wrapper as 500.
 */
using NLog;
using OCCommon.Extensions;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Services.WebServer.Types;
using OCCommon.Services.WebServer.Types.Requests;
using OCCommon.Services.WebServer.Types.Responses;
using OCService.Services.DataStore.Types.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace OCService.Services.WebServer.Controllers
{
	[RoutePrefix("api/regions"), Authorize]
	public class RegionController : BaseController
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		public RegionController() { }

		[Route(""), HttpGet]
		[ResponseType(typeof(IEnumerable<RegionResp>))]
		public async Task<IHttpActionResult> GetRegions()
		{
			var resp = Enumerable.Empty<RegionResp>();
			try
			{
				var list = await DataStore.GetEnrolledRegions();
				resp = Mapper.Mapper.Map<IEnumerable<RegionResp>>(list);
			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while GetRegions");
				return InternalServerError();
			}
			return Ok(resp);
		}

		[Route("{regionId}"), HttpGet]
		[ResponseType(typeof(RegionResp))]
		public async Task<IHttpActionResult> GetRegion(Guid? regionId)
		{
			RegionResp resp = null;
			// A missing region id is answered with 404 rather than 400, the same as in the other
			// region routes.
			if (!regionId.HasValue)
			{
				return NotFound();
			}

			try
			{
				var region = await DataStore.GetRegion(regionId.Value);
				if (region == null)
				{
					return NotFound();
				}

				resp = Mapper.Mapper.Map<RegionResp>(region);
			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while GetRegion");
				return InternalServerError();
			}
			return Ok(resp);
		}

		[Route("{regionId}/set_occupancy"), HttpPost]
		public async Task<IHttpActionResult> SetOccupancy(Guid? regionId, [FromBody] SetOccupancyLogReq request)
		{
			if (!regionId.HasValue)
			{
				return NotFound();
			}

			if (!request.IsValid())
			{
				Log.Debug("Unable to SetOccupancy, request is invalid");
				return BadRequest();
			}

			try
			{
				var log = await DataStore.GetOccupancyLog(regionId.Value);
				// Updates only apply to regions that already have a log; none is created here.
				if (log == null)
				{
					return NotFound();
				}

				// Each counter the request leaves null keeps its stored value. Example: stored
				// occupancy 5, in 20, out 15 and a request with only Occupancy 3 give an item of
				// (3, 20, 15).
				var occ = request.Occupancy.HasValue ? request.Occupancy.Value : log.Occupancy;
				var tIn = request.TotalIn.HasValue ? request.TotalIn.Value : log.TotalIn;
				var tOut = request.TotalOut.HasValue ? request.TotalOut.Value : log.TotalOut;

				var res = await Wrapper.AddUpdateOccupancyLog(regionId.Value, new OccupancyLogItem(occ, tIn, tOut, true));
				// Apart from an exception, a null result from Wrapper is the only failure signal,
				// and it maps to 500.
				if (res == null)
				{
					return InternalServerError();
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while SetOccupancy");
				return InternalServerError();
			}

			return Ok();
		}

		[Route("{regionId}/reset_occupancy"), HttpPost]
		public async Task<IHttpActionResult> ResetOccupancy(Guid? regionId)
		{
			if (!regionId.HasValue)
			{
				return NotFound();
			}

			try
			{
				var log = await DataStore.GetOccupancyLog(regionId.Value);
				if (log == null)
				{
					return NotFound();
				}

				// Only the current occupancy is zeroed; the running in and out totals carry over
				// from the stored log.
				var res = await Wrapper.AddUpdateOccupancyLog(regionId.Value, new OccupancyLogItem(0, log.TotalIn, log.TotalOut, true));
				if (res == null)
				{
					return InternalServerError();
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while ResetOccupancy");
				return InternalServerError();
			}

			return Ok();
		}

		[Route("{regionId}/reset_totals"), HttpPost]
		public async Task<IHttpActionResult> ResetTotals(Guid? regionId)
		{
			RegionResp resp = null;
			if (!regionId.HasValue)
			{
				return NotFound();
			}

			try
			{
				var log = await DataStore.GetOccupancyLog(regionId.Value);
				if (log == null)
				{
					return NotFound();
				}

				// The inverse of ResetOccupancy: occupancy is kept and both totals go back to
				// zero.
				var res = await Wrapper.AddUpdateOccupancyLog(regionId.Value, new OccupancyLogItem(log.Occupancy, 0, 0, true));
				if (res == null)
				{
					return InternalServerError();
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Threw while ResetTotals");
				return InternalServerError();
			}
			return Ok(resp);
		}

	}
}
