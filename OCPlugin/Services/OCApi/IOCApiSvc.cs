/*
 * A contract for the occupancy service client. It has a Start/Stop lifecycle that takes an
 * endpoint and login credentials. It offers reads of occupancy logs (a list, or the latest one for
 * a request) and of regions. It also has per-region commands keyed by Guid that return a bool.
 */
using OCCommon.Services.WebServer.Types.Requests;
using OCCommon.Services.WebServer.Types.Responses;
using OCPlugin.Services.OCApi.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OCPlugin.Services.OCApi
{
    internal interface IOCApiSvc
    {
        bool IsStarted { get; }

        Task Start(OCEndpointInfo info, LoginReq credentials);

        Task Stop();

        Task<IEnumerable<OccupancyLogResp>> GetOccupancyLogs(OccupancyLogsReq request);

        Task<OccupancyLogResp> GetLatestOccupancyLog(OccupancyLogReq request);

        Task<IEnumerable<RegionResp>> GetRegions();

        Task<bool> ResetOccupancy(Guid regionId);

        Task<bool> ResetTotals(Guid regionId);

        Task<bool> SetOccupancy(Guid regionId, int occupancy);
    }
}
