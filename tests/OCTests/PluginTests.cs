/*
 * Tests the plugin side against the running service fixture. Endpoint details are written by one
 * InfoStoreSvc and read by a fresh one, each built from a new Unity container registered by
 * CommonModule, so anything read back must have come from storage and not from a shared object.
 * The API test enrolls a region, logs in from the stored endpoint, then drives OCApiSvc through
 * listing regions, reading latest and ranged occupancy logs, setting and resetting, and stopping.
 * Membership in the "Service" collection keeps these tests from running in parallel with the web
 * server tests that share the fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OCCommon;
using OCCommon.Services.Crypto;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Services.WebServer.Types.Requests;
using OCCommon.Services.WebServer.Types.Responses;
using OCPlugin.Services.InfoStore;
using OCPlugin.Services.InfoStore.Types;
using OCPlugin.Services.OCApi;
using Prism.Ioc;
using Unity;
using Xunit;
using Utils = OCPlugin.Types.Utils;

namespace OCTests
{
    // The plugin's API client (OCApiSvc) and its login from the stored endpoint (Utils.TryLogin), against the service.
    [Collection("Service")]
    public class PluginTests
    {
        private readonly ServiceFixture _service;

        public PluginTests(ServiceFixture service) => _service = service;

        /// <summary>
        /// Every call builds its own container and store, so nothing is cached between a save and a
        /// later read.
        /// </summary>
        private static InfoStoreSvc NewInfoStore()
        {
            var registry = new UnityContainerExtension(new UnityContainer());
            new CommonModule().RegisterTypes(registry);
            return new InfoStoreSvc(registry.Resolve<ICryptoSvc>());
        }

        // The settings view's save: the endpoint stored, then the login from it.
        private static async Task<bool> SaveAndLogin(IOCApiSvc api, string password)
        {
            // Saving with one instance and logging in with another means TryLogin sees only what
            // SetOcEndpointInfo stored.
            await NewInfoStore().SetOcEndpointInfo(new OCEndpointInfo
                { Host = "localhost", Port = ServiceFixture.WebAppPort, Username = "admin", Password = password });
            return await Utils.TryLogin(NewInfoStore(), api);
        }

        [Fact]
        public async Task InfoStore_KeepsTheEndpointAcrossStarts_PasswordEncrypted()
        {
            await NewInfoStore().SetOcEndpointInfo(new OCEndpointInfo { Host = "localhost", Port = 5443, Username = "admin", Password = "secret" });

            // A second instance reads the password back as "secret", while the file check below
            // shows that text is not written as is.
            var info = await NewInfoStore().GetOcEndpointInfo();
            Assert.Equal(("localhost", (ushort)5443, "admin", "secret", true), (info.Host, info.Port, info.Username, info.Password, info.IsValid));
            // The assertion assumes the store writes to this path under the user's ApplicationData
            // folder.
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OCPlugin", "endpoint.json");
            Assert.DoesNotContain("secret", File.ReadAllText(file));
        }

        [Fact]
        public async Task ApiClient_Regions_LiveOccupancy_SetAndReset_Logs()
        {
            var region = await _service.StartWithRegion("Lobby", 30, new OccupancyLogItem(4, 6, 2, true));
            var api = new OCApiSvc();
            // Starting a minute back keeps the occupancy log written by SetOccupancy inside the
            // range queried below.
            var from = DateTime.UtcNow.AddMinutes(-1);

            // After a failed login GetRegions returns an empty list rather than throwing; "pw" is
            // the password of the VX user the fixture sets up.
            Assert.False(await SaveAndLogin(api, "bad"));
            Assert.Empty(await api.GetRegions());
            Assert.True(await SaveAndLogin(api, "pw"));

            Assert.Equal(30, (await api.GetRegions()).Single(r => r.Id == region).MaxOccupancy);
            Task<OccupancyLogResp> Latest() => api.GetLatestOccupancyLog(new OccupancyLogReq { RegionId = region });
            var log = await Latest();
            // Occupancy 4 and TotalIn 6 match the seeded log item, while MaxOccupancy 30 comes
            // from the region passed to StartWithRegion.
            Assert.Equal((4, 6L, 30), (log.Occupancy, log.TotalIn, log.MaxOccupancy));
            Assert.True(await api.SetOccupancy(region, 9));
            Assert.Equal(9, (await Latest()).Occupancy);
            var logs = await api.GetOccupancyLogs(new OccupancyLogsReq { RegionId = region, StartTime = from, EndTime = DateTime.UtcNow.AddMinutes(1) });
            Assert.Contains(logs, l => l.Occupancy == 9);
            Assert.True(await api.ResetOccupancy(region));
            Assert.True(await api.ResetTotals(region));
            log = await Latest();
            // After both resets, the occupancy and both totals read as zero.
            Assert.Equal((0, 0L, 0L), (log.Occupancy, log.TotalIn, log.TotalOut));

            await api.Stop();
            Assert.False(api.IsStarted);
        }
    }
}
