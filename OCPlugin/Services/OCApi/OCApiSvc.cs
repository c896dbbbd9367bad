/*
 * Wraps a remote HTTP API behind a cookie-based session. Start posts JSON credentials to the login
 * route and, once that request succeeds, keeps the endpoint; Stop calls the logout route and then
 * drops both cookies and endpoint. The query and region methods build URIs from the stored host
 * and port and reuse the one cookie-carrying client, so they only do anything between a successful
 * Start and Stop. After argument checks, every call runs under one async lock, because the
 * client's headers, cookies and the endpoint are shared and are reset on each request. Failures
 * are logged and returned as an empty list, null or false rather than thrown.
 */
using NLog;
using OCCommon.Extensions;
using OCCommon.Services.WebServer.Types;
using OCCommon.Services.WebServer.Types.Requests;
using OCCommon.Services.WebServer.Types.Responses;
using OCCommon.Types;
using OCPlugin.Services.OCApi.Types;
using OCPlugin.Types;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web;

namespace OCPlugin.Services.OCApi
{
    internal class OCApiSvc : IOCApiSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private const string MimeJson = "application/json";

        /// <summary>
        /// Endpoint of the current session; it is set only after a login request completes and
        /// cleared only after a logout completes.
        /// </summary>
        private OCEndpointInfo _info;
        private CookieAwareWebClient _client;
        private Locker _locker;

        /// <summary>
        /// Both parts are needed: an endpoint from a completed login and at least one cookie in the
        /// client. A login answered without a cookie therefore leaves the service reporting stopped
        /// even though _info is set.
        /// </summary>
        public bool IsStarted => _info != null && _client.HasCookies;

        public OCApiSvc()
        {
            _client = new CookieAwareWebClient();
            // Guards _client and _info; each method below holds it for its whole request, so calls
            // never overlap on the shared client.
            _locker = new Locker();
        }

        public async Task Start(OCEndpointInfo info, LoginReq credentials)
        {
            // Checked before taking the lock, so invalid credentials return at once without
            // waiting behind other calls.
            if (!credentials.IsValid())
            {
                Log.Debug("Unable to Start, credentials are invalid");
                return;
            }

            using (await _locker.Lock())
            {
                // A second Start during a session is ignored; it neither switches endpoint nor
                // logs in again with the new credentials.
                if (IsStarted)
                {
                    Log.Info("Attempted to Start, already started");
                    return;
                }

                try
                {
                    var uri = $"http://{info.Host}:{info.Port}/api/auth/login";
                    var data = credentials.SerializeJson();
                    if (!data.IsValid())
                    {
                        Log.Warn("Unable to serialize the provided credentials");
                        return;
                    }

                    // The client is reused, so headers left by an earlier call are cleared before
                    // the JSON content type is added.
                    _client.ClearHeaders();
                    _client.Headers.Add(HttpRequestHeader.ContentType, MimeJson);

                    // UploadString sends a POST by default; the reply body is ignored, while any
                    // cookie the server sets is kept in the client's container for later requests.
                    await _client.UploadStringTaskAsync(uri, data);

                    // Reached only if the POST did not throw; on failure _info keeps its previous
                    // value.
                    _info = info;
                }
                catch (WebException we)
                {
                    // A WebException covers HTTP error statuses and unreachable hosts, so it is
                    // logged at debug level; anything else is an error. Neither is rethrown, so
                    // callers learn the outcome only from IsStarted.
                    Log.Debug(we, "Threw WebException while Start");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while Start");
                }
            }
        }

        public async Task Stop()
        {
            using (await _locker.Lock())
            {
                if (!IsStarted)
                {
                    Log.Info("Attempted to Stop, already stopped");
                    return;
                }

                try
                {
                    var uri = $"http://{_info.Host}:{_info.Port}/api/auth/logout";

                    _client.ClearHeaders();
                    // Logout is a GET; clearing headers keeps an earlier Content-Type from going
                    // with it.
                    await _client.DownloadStringTaskAsync(uri);

                    // Cookies and endpoint are dropped only after logout succeeds; if the request
                    // throws, the session stays and IsStarted still reports true.
                    _client.ClearCookies();
                    _info = null;
                }
                catch (WebException we)
                {
                    Log.Debug(we, "Threw WebException while Stop");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while Stop");
                }
            }
        }

        public async Task<IEnumerable<OccupancyLogResp>> GetOccupancyLogs(OccupancyLogsReq request)
        {
            // Returned unchanged on every early exit or failure, so callers get an empty list
            // rather than null.
            var logs = new List<OccupancyLogResp>();

            if (!request.IsValid())
            {
                Log.Debug("Unable to GetOccupancyLogs, request is invalid");
                return logs;
            }

            using (await _locker.Lock())
            {
                if (!IsStarted)
                {
                    Log.Info("Attempted to GetOccupancyLogs, stopped");
                    return logs;
                }

                try
                {
                    var uri = $"http://{_info.Host}:{_info.Port}/api/occupancy/logs";

                    var builder = new UriBuilder(uri);
                    // An empty parsed collection is used as a builder whose ToString URL-encodes
                    // each key and value, joining them as
                    // region_id=...&start_time=...&end_time=...
                    var query = HttpUtility.ParseQueryString(string.Empty);
                    // RegionId, StartTime and EndTime are nullable; .Value throws
                    // InvalidOperationException when one is empty, and the general catch below
                    // would log it.
                    query["region_id"] = request.RegionId.Value.ToString();
                    query["start_time"] = request.StartTime.Value.ToRfc3339();
                    query["end_time"] = request.EndTime.Value.ToRfc3339();
                    builder.Query = query.ToString();
                    // UriBuilder.ToString yields the base URI with the encoded query attached,
                    // replacing the plain string.
                    uri = builder.ToString();

                    _client.ClearHeaders();

                    var dataStr = await _client.DownloadStringTaskAsync(uri);
                    // A body that fails the string check gives an empty list without any log
                    // entry.
                    if (!dataStr.IsValid())
                    {
                        return logs;
                    }

                    var items = dataStr.DeserializeJson<IEnumerable<OccupancyLogResp>>();
                    logs.AddRange(items);
                }
                catch (WebException we)
                {
                    Log.Debug(we, "Threw WebException while GetOccupancyLogs");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while GetOccupancyLogs");
                }
            }

            return logs;
        }

        public async Task<OccupancyLogResp> GetLatestOccupancyLog(OccupancyLogReq request)
        {
            // Null covers an invalid request, no session, an empty body and any failure alike.
            OccupancyLogResp log = null;

            if (!request.IsValid())
            {
                Log.Debug("Unable to GetLatestOccupancyLog, request is invalid");
                return log;
            }

            using (await _locker.Lock())
            {
                if (!IsStarted)
                {
                    Log.Info("Attempted to GetLatestOccupancyLog, stopped");
                    return log;
                }

                try
                {
                    var uri = $"http://{_info.Host}:{_info.Port}/api/occupancy/log";

                    var builder = new UriBuilder(uri);
                    var query = HttpUtility.ParseQueryString(string.Empty);
                    // Unlike GetOccupancyLogs, only region_id is sent, with no time range.
                    query["region_id"] = request.RegionId.Value.ToString();
                    builder.Query = query.ToString();
                    uri = builder.ToString();

                    _client.ClearHeaders();

                    var dataStr = await _client.DownloadStringTaskAsync(uri);
                    if (!dataStr.IsValid())
                    {
                        return log;
                    }

                    log = dataStr.DeserializeJson<OccupancyLogResp>();
                }
                catch (WebException we)
                {
                    Log.Debug(we, "Threw WebException while GetLatestOccupancyLog");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while GetLatestOccupancyLog");
                }
            }

            return log;
        }

        /// <summary>
        /// Takes no arguments, so there is nothing to validate before the lock.
        /// </summary>
        public async Task<IEnumerable<RegionResp>> GetRegions()
        {
            var regions = new List<RegionResp>();

            using (await _locker.Lock())
            {
                if (!IsStarted)
                {
                    Log.Info("Attempted to GetRegions, stopped");
                    return regions;
                }

                try
                {
                    var uri = $"http://{_info.Host}:{_info.Port}/api/regions";

                    _client.ClearHeaders();

                    var dataStr = await _client.DownloadStringTaskAsync(uri);
                    if (!dataStr.IsValid())
                    {
                        return regions;
                    }

                    var items = dataStr.DeserializeJson<IEnumerable<RegionResp>>();
                    regions.AddRange(items);
                }
                catch (WebException we)
                {
                    Log.Debug(we, "Threw WebException while GetRegions");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while GetRegions");
                }
            }

            return regions;
        }

        public async Task<bool> ResetOccupancy(Guid regionId)
        {
            // True only when the POST completed without throwing; the response body is never read.
            bool success = false;

            using (await _locker.Lock())
            {
                if (!IsStarted)
                {
                    Log.Info("Attempted to ResetOccupancy, stopped");
                    return success;
                }

                try
                {
                    // The Guid goes into the path in its default hyphenated form.
                    var uri = $"http://{_info.Host}:{_info.Port}/api/regions/{regionId}/reset_occupancy";

                    _client.ClearHeaders();
                    _client.Headers.Add(HttpRequestHeader.ContentType, MimeJson);

                    // The body is an empty JSON object, matching the JSON Content-Type set above.
                    await _client.UploadStringTaskAsync(uri, "{}");

                    success = true;
                }
                catch (WebException we)
                {
                    Log.Debug(we, "Threw WebException while ResetOccupancy");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while ResetOccupancy");
                }
            }

            return success;
        }

        public async Task<bool> ResetTotals(Guid regionId)
        {
            bool success = false;

            using (await _locker.Lock())
            {
                if (!IsStarted)
                {
                    Log.Info("Attempted to ResetTotals, stopped");
                    return success;
                }

                try
                {
                    // Same flow as ResetOccupancy; only the route differs.
                    var uri = $"http://{_info.Host}:{_info.Port}/api/regions/{regionId}/reset_totals";

                    _client.ClearHeaders();
                    _client.Headers.Add(HttpRequestHeader.ContentType, MimeJson);

                    await _client.UploadStringTaskAsync(uri, "{}");

                    success = true;
                }
                catch (WebException we)
                {
                    Log.Debug(we, "Threw WebException while ResetTotals");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while ResetTotals");
                }
            }

            return success;
        }

        public async Task<bool> SetOccupancy(Guid regionId, int occupancy)
        {
            bool success = false;

            using (await _locker.Lock())
            {
                if (!IsStarted)
                {
                    Log.Info("Attempted to SetOccupancy, stopped");
                    return success;
                }

                try
                {
                    var uri = $"http://{_info.Host}:{_info.Port}/api/regions/{regionId}/set_occupancy";

                    _client.ClearHeaders();
                    _client.Headers.Add(HttpRequestHeader.ContentType, MimeJson);

                    // The anonymous type has one property named occupancy, so a serializer that
                    // keeps property names sends 12 as {"occupancy":12}.
                    dynamic data = new { occupancy };

                    // Extension-method syntax cannot bind to a dynamic receiver, so the static
                    // form is called; it is fully qualified because both imported namespaces
                    // contain a Utils class.
                    await _client.UploadStringTaskAsync(uri, OCCommon.Types.Utils.SerializeJson(data));

                    success = true;
                }
                catch (WebException we)
                {
                    Log.Debug(we, "Threw WebException while SetOccupancy");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while SetOccupancy");
                }
            }

            return success;
        }
    }
}
