/*
 * Checks the data store against the PostgreSQL database that the shared service fixture runs,
 * through IDataStoreWrapperSvc and through raw SQL on a fresh OccupancyContext. Several tests stop
 * and start the fixture's DataStore to check what survives a restart and a failed first setup, and
 * how logs are pruned after a start. RunProcess is checked by capturing Utils' warnings in an NLog
 * memory target. The last test runs OCService.exe as a separate mono-service process with its own
 * data folder, drives it only over remoting, and checks that PostgreSQL stopped along with it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using NLog.Targets;
using OCCommon;
using OCCommon.Services.Remoting;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Types;
using OCService.Services.DataStore;
using OCService.Services.DataStore.Types;
using Prism.Ioc;
using Unity;
using Xunit;

namespace OCTests
{
    [Collection("Service")]
    public class DataStoreTests
    {
        private readonly ServiceFixture _service;

        public DataStoreTests(ServiceFixture service) => _service = service;

        private IDataStoreWrapperSvc Wrapper => _service.Container.Resolve<IDataStoreWrapperSvc>();

        /// <summary>
        /// Each query opens and disposes its own context and takes the first row, so a query with
        /// no rows gives default(T): 0 for int and null for string. The counts are cast to int4
        /// because PostgreSQL's count returns bigint.
        /// </summary>
        private static T Sql<T>(string sql, params object[] args)
        {
            using (var ctx = new OccupancyContext(false))
                return ctx.Database.SqlQuery<T>(sql, args).FirstOrDefault();
        }

        private async Task<Guid> NewRegion() => (await Wrapper.AddUpdateRegion(new RegionItem { Name = "Hall", MaxOccupancy = 10 })).Id.Value;

        [Fact]
        public async Task Start_CreatesAndMigratesTheDatabase_LaterStartsKeepIt()
        {
            // PostgreSQL writes PG_VERSION into every data directory it initialises, so the file
            // shows that the setup ran in the fixture's folder.
            Assert.True(File.Exists(Path.Combine(_service.DataDir, "PG_VERSION")));
            // The schema version stored by the migrations, together with a cameras table that has
            // no password column.
            Assert.Equal(2, Sql<int>("SELECT version FROM system"));
            Assert.Equal(0, Sql<int>("SELECT count(*)::int4 FROM information_schema.columns WHERE table_name = 'cameras' AND column_name = 'password'"));

            var id = await NewRegion();
            // A stop followed by a start must keep the region created above, proving a later start
            // reuses the database rather than recreating it.
            await _service.DataStore.Stop();
            await _service.DataStore.Start();
            Assert.Contains(await Wrapper.GetRegions(), r => r.Id == id);
        }

        [Fact]
        public async Task Start_AFailedFirstSetupIsDoneAgainOnTheNextStart()
        {
            await _service.DataStore.Stop();
            // With the data folder gone, the next Start has to do the first setup again.
            Directory.Delete(_service.DataDir, true);
            var path = Environment.GetEnvironmentVariable("PATH");
            // With PATH pointing nowhere, the PostgreSQL tools cannot be found, so that setup
            // fails. The finally block puts PATH back even if Start throws.
            Environment.SetEnvironmentVariable("PATH", "/nonexistent");
            try
            {
                await _service.DataStore.Start();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // A failed setup leaves the store stopped and removes the half-made folder, so the
            // second Start below begins the setup from scratch and succeeds.
            Assert.False(_service.DataStore.IsStarted);
            Assert.False(Directory.Exists(_service.DataDir));

            await _service.DataStore.Start();
            Assert.True(_service.DataStore.IsStarted);
        }

        [Fact]
        public async Task RunProcess_LogsAllTheToolsOutputFromBothStreams()
        {
            // Captures only Warn messages from the Utils logger, which is where RunProcess logs
            // the tool's output.
            var target = new MemoryTarget { Layout = "${message}" };
            LogManager.Configuration.AddRuleForOneLevel(LogLevel.Warn, target, typeof(Utils).FullName);
            LogManager.ReconfigExistingLoggers();

            // The shell prints 20000 lines on stdout and 20000 on stderr. All 40000 must end up in
            // one warning, so neither stream may be lost or split into several messages.
            Assert.True(await Utils.RunProcess("sh", "-c \"seq 20000; seq 20000 >&2\""));
            Assert.Equal(40000, target.Logs.Single().Split('\n').Count(l => l.Trim().Length > 0));
        }

        [Fact]
        public async Task Regions_RenameAndDelete_DeletingTakesThresholds()
        {
            // The name is stored trimmed: " Hall " comes back as "Hall".
            var region = await Wrapper.AddUpdateRegion(new RegionItem { Name = " Hall ", MaxOccupancy = 10 });
            Assert.Equal("Hall", region.Name);
            region.Name = "Lobby";
            // Sending the same item again, with its Id set, renames the region rather than adding
            // another.
            await Wrapper.AddUpdateRegion(region);
            Assert.Contains(await Wrapper.GetRegions(), r => r.Id == region.Id && r.Name == "Lobby" && r.MaxOccupancy == 10);

            // true stores direction "over" and false stores "under".
            var over = await Wrapper.AddUpdateThreshold(region.Id.Value, new ThresholdItem { Name = "Full", Threshold = 8 }, true);
            await Wrapper.AddUpdateThreshold(region.Id.Value, new ThresholdItem { Name = "Empty", Threshold = 0 }, false);
            Assert.Equal(new[] { "over", "under" }, (await Wrapper.GetThresholds(region.Id.Value)).Select(t => t.Direction).OrderBy(d => d));
            Assert.True(await Wrapper.DeleteThreshold(over.Id.Value));
            Assert.Equal("Empty", (await Wrapper.GetThresholds(region.Id.Value)).Single().Name);

            Assert.True(await Wrapper.DeleteRegion(region.Id.Value));
            Assert.DoesNotContain(await Wrapper.GetRegions(), r => r.Id == region.Id);
            // Deleting the region must also delete its thresholds rows, checked directly in SQL.
            Assert.Equal(0, Sql<int>("SELECT count(*)::int4 FROM thresholds WHERE region_fk = @p0", region.Id.Value));
        }

        [Fact]
        public async Task Counters_EnrolOncePerRegionAndDirection_DeletesCleanOrphans()
        {
            Guid a = await NewRegion(), b = await NewRegion();
            var camera = new CameraItem { VxDeviceId = Guid.NewGuid().ToString(), Name = "Cam", Host = "localhost", Port = 80 };
            // The analytic ids end in region a's id, so the LIKE queries below count only this
            // test's counter rows.
            var counters = new[] { new CounterItem("l1-" + a, "Door 1"), new CounterItem("l2-" + a, "Door 2") };

            // Only the first enrolment succeeds. Repeating it for the same region and direction
            // gives false, and so does an unknown region. The same counter as "out" in a, or as
            // "in" in b, is a new enrolment.
            Assert.True(await Wrapper.AddUpdateCounters(a, camera, counters, true));
            Assert.False(await Wrapper.AddUpdateCounters(a, camera, counters, true));
            Assert.False(await Wrapper.AddUpdateCounters(Guid.NewGuid(), camera, counters, true));
            Assert.True(await Wrapper.AddUpdateCounters(a, camera, counters.Take(1), false));
            Assert.True(await Wrapper.AddUpdateCounters(b, camera, counters.Take(1), true));
            var inA = await Wrapper.GetCounters(a);
            // Region a holds l1 in, l2 in and l1 out.
            Assert.Equal(3, inA.Count());
            Assert.Equal(camera.VxDeviceId, inA.First().Camera.VxDeviceId);
            // l1's in-counter in region a and the one in region b have the same Id, so both
            // regions share one counter row per analytic and direction.
            Assert.Equal(inA.Single(c => c.AnalyticId == counters[0].AnalyticId && c.Direction == "in").Id, (await Wrapper.GetCounters(b)).Single().Id);
            Assert.Single(await Wrapper.GetCounters(true, a), c => c.AnalyticId == counters[0].AnalyticId);

            // Removes a's in-enrolments. The l2 row goes with them, but l1-in stays, since b still
            // uses it, and l1-out stays for a. That leaves the 2 rows counted below.
            Assert.True(await Wrapper.DeleteCounters(a, true));
            Assert.Equal("out", (await Wrapper.GetCounters(a)).Single().Direction);
            Assert.Single(await Wrapper.GetCounters(b));
            Assert.Equal(2, Sql<int>("SELECT count(*)::int4 FROM counters WHERE analytic_id LIKE @p0", "%" + a));

            // Once both regions are gone, the camera and all of this test's counter rows must be
            // gone too.
            Assert.True(await Wrapper.DeleteRegion(b));
            Assert.True(await Wrapper.DeleteRegion(a));
            Assert.Empty(await _service.DataStore.GetCameras(c => c.VxDeviceId == camera.VxDeviceId));
            Assert.Equal(0, Sql<int>("SELECT count(*)::int4 FROM counters WHERE analytic_id LIKE @p0", "%" + a));
        }

        [Fact]
        public async Task OccupancyLogs_LatestIsCached_PruningKeepsNewestUnlockedAndLocked()
        {
            var region = await NewRegion();
            // Rows are written by hand with ages of 7 h (locked), 6 h, 5 h and 1 h, and with
            // occupancies 1 to 4, so each row can be recognised by its occupancy.
            using (var ctx = new OccupancyContext(false))
                foreach (var (occupancy, hours, locked) in new[] { (1, 7, true), (2, 6, false), (3, 5, false), (4, 1, false) })
                    ctx.Database.ExecuteSqlCommand("INSERT INTO occupancy_logs (occupancy, total_in, total_out, region_fk, locked, timestamp) VALUES (@p0, 0, 0, @p1, @p2, @p3)",
                        occupancy, region, locked, DateTime.UtcNow.AddHours(-hours));

            // The latest row (occupancy 4) is read first. After the add, the latest read gives the
            // new occupancy 5.
            Assert.Equal(4, (await Wrapper.GetOccupancyLog(region)).Occupancy);
            Assert.Equal(5, (await Wrapper.AddUpdateOccupancyLog(region, new OccupancyLogItem(5, 7, 2, true))).Occupancy);
            Assert.Equal(5, (await Wrapper.GetOccupancyLog(region)).Occupancy);

            await _service.DataStore.Stop();
            await _service.DataStore.Start();
            // Pruning runs after Start returns, so the row count is polled every 100 ms, for up to
            // about 10 s, until it falls to 4.
            for (var i = 0; i < 100 && Sql<int>("SELECT count(*)::int4 FROM occupancy_logs WHERE region_fk = @p0", region) > 4; i++)
                await Task.Delay(100);
            // Only the 6-hour-old row (occupancy 2) is pruned; the locked oldest row and the rest
            // remain.
            Assert.Equal("1,3,4,5", Sql<string>("SELECT string_agg(occupancy::text, ',' ORDER BY occupancy) FROM occupancy_logs WHERE region_fk = @p0", region));
            Assert.Equal(new[] { 5 }, (await _service.DataStore.GetOccupancyLogs(region, DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(1)))
                .Select(l => l.Occupancy));
        }

        [Fact]
        public void ServiceActions_WorkFromASecondProcess()
        {
            // A private XDG_DATA_HOME, so the service's database and data go into a folder that
            // the test deletes afterwards.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ocsvc-" + Guid.NewGuid())).FullName;
            // exec replaces the shell with mono-service, so the process started here is the
            // service itself and the kill -TERM below reaches it directly. --no-daemon keeps it in
            // the foreground, and its output goes to out.log in the same folder.
            var psi = new ProcessStartInfo("sh", $"-c 'exec mono-service --no-daemon -l:{dir}/lock OCService.exe > {dir}/out.log 2>&1'")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(typeof(DataStoreSvc).Assembly.Location),
            };
            psi.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            var service = Process.Start(psi);
            bool postgresStopped;
            try
            {
                var registry = new UnityContainerExtension(new UnityContainer());
                // Only the common module is registered, which is enough for the remoting client.
                new CommonModule().RegisterTypes(registry);
                var remoting = registry.Resolve<IRemotingSvc>();
                var shared = remoting.ClientGetObject("OCTests").Result;
                // The service needs time to start PostgreSQL and publish its object, so the lookup
                // is retried once a second for up to about 60 s.
                for (var i = 0; i < 60 && shared == null; i++)
                {
                    Thread.Sleep(1000);
                    shared = remoting.ClientGetObject("OCTests").Result;
                }
                var actions = shared.ServiceActions;

                Assert.True(actions.Ping());
                Assert.Equal(5443, actions.GetWebAppPort());
                actions.AddUpdateVideoXpert(new VideoXpertItem { Host = "localhost", Port = 443, Username = "admin", Password = "pw" });
                Assert.Equal("pw", actions.GetVideoXpert().Password);
                var region = actions.AddUpdateRegion(new RegionItem { Name = "Hall", MaxOccupancy = 10 });
                region.Name = "Lobby";
                actions.AddUpdateRegion(region);
                var camera = new CameraItem { VxDeviceId = "cam", Name = "Cam", Host = "localhost", Port = 80 };
                Assert.True(actions.AddUpdateCounters(region.Id.Value, camera, new[] { new CounterItem("l1", "Door 1"), new CounterItem("l2", "Door 2") }, true));
                actions.AddUpdateThreshold(region.Id.Value, new ThresholdItem { Name = "Full", Threshold = 8 }, true);
                Assert.Equal("Lobby", actions.GetRegions().Single().Name);
                Assert.Equal(2, actions.GetCounters(region.Id.Value).Count());
                Assert.Equal(8, actions.GetThresholds(region.Id.Value).Single().Threshold);

                // After a restart of the service, the renamed region must still be there.
                actions.Restart();
                Assert.Equal("Lobby", actions.GetRegions().Single().Name);
                Assert.True(actions.DeleteRegion(region.Id.Value));
                Assert.Empty(actions.GetRegions());

                actions.AddUpdateRegion(new RegionItem { Name = "Hall" });
                // DeleteAllData must clear the regions and the VideoXpert settings alike.
                Assert.True(actions.DeleteAllData());
                Assert.Empty(actions.GetRegions());
                Assert.Null(actions.GetVideoXpert());
            }
            finally
            {
                // SIGTERM lets the service shut down in order; it is killed only if it has not
                // exited within 60 s.
                Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                if (!service.WaitForExit(60000))
                    service.Kill();
                // PostgreSQL keeps postmaster.pid while it runs, so the file's absence shows the
                // database stopped with the service. It is checked before the folder is deleted
                // and asserted after finally.
                postgresStopped = !File.Exists(Path.Combine(dir, "Dranetia", "OccupancyCounter", "Postgresql", "postmaster.pid"));
                Directory.Delete(dir, true);
            }
            Assert.True(postgresStopped);
        }
    }
}
