/*
 * Runs the counting pipeline end to end against the shared service fixture. Metadata documents are
 * appended to local files that serve as RTSP endpoints. Results are read back from the occupancy
 * log, from the events file that VXSystem appends injected events to, or from the events that the
 * RTSP and camera services raise. StartCounting builds a region with its counters and thresholds
 * through the data store wrapper and restarts RtspMgrSvc so that it picks them up; Send then feeds
 * documents. Each test polls with WaitForTruth for up to 10 s and stops what it started before its
 * final asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Services.Rtsp;
using OCCommon.Services.Rtsp.Types;
using OCService.Services.DataStore;
using OCService.Services.DataStore.Types;
using OCService.Services.RtspMgr;
using OCService.Services.RtspMgr.Types;
using OCService.Services.ServiceMgr;
using Prism.Ioc;
using Xunit;

namespace OCTests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests and DataStoreTests
    /// never drive the shared service at the same time.
    /// </summary>
    [Collection("Service")]
    public class CountingTests
    {
        /// <summary>
        /// One temporary folder per test run, made once when the class is first used; every
        /// endpoint file and the events file go there.
        /// </summary>
        private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "meta-" + Guid.NewGuid())).FullName;
        private static readonly string Events = Path.Combine(Dir, "events.jsonl");
        private readonly ServiceFixture _service;

        public CountingTests(ServiceFixture service) => _service = service;

        private IDataStoreWrapperSvc Wrapper => _service.Container.Resolve<IDataStoreWrapperSvc>();

        /// <summary>
        /// Blocks on the task with Result, so it can sit inside the synchronous predicates given to
        /// WaitForTruth.
        /// </summary>
        private OccupancyLogDto LogOf(Guid region) => Wrapper.GetOccupancyLog(region).Result;

        /// <summary>
        /// Gives an empty array until the first event is written, so a count taken before any
        /// injection is 0 instead of an exception.
        /// </summary>
        private static string[] EventLines() => File.Exists(Events) ? File.ReadAllLines(Events) : new string[0];

        // A region created as the configurator creates it, with in-counter "in" and out-counter "out" on a stand-in
        // camera whose metadata data source plays the returned file; the service then adds it to RtspMgrSvc and starts it.
        private async Task<(Guid, RtspEndpointInfo)> StartCounting(params (string Name, int Threshold, bool IsOver)[] thresholds)
        {
            // A file URI with a fresh name, so each call gets its own document stream.
            var info = NewEndpoint();
            var device = Guid.NewGuid().ToString();
            // Set before login, so situation events injected while this test runs are appended to
            // Events.
            Environment.SetEnvironmentVariable("VXSDK_EVENTS_FILE", Events);
            // Json.NET accepts the single quotes and unquoted names here. A fresh device id per
            // call keeps this camera apart from those of earlier tests, and its metadata interface
            // points at the file endpoint.
            await _service.LoginToVx("[{Id:'" + device + "',Name:'Cam',Type:'camera',State:'online',DataSources:[{Id:'m',Type:'Metadata'," +
                "AnalyticsEnabled:true,DataInterfaces:[{RenderType:'Metadata',DataEndpoint:'" + info.Endpoint + "'}]}]}]");

            var region = (await Wrapper.AddUpdateRegion(new RegionItem { Name = "Hall", MaxOccupancy = 20 })).Id.Value;
            // Starts the region's log at occupancy 0 with 0 in and 0 out, so the totals asserted
            // later count only what the documents add.
            await Wrapper.AddUpdateOccupancyLog(region, new OccupancyLogItem(0, 0, 0, true));
            var camera = new CameraItem { VxDeviceId = device, Name = "Cam", Host = "localhost", Port = 80 };
            // The same camera gets "in" as an in-counter (true) and "out" as an out-counter
            // (false).
            await Wrapper.AddUpdateCounters(region, camera, new[] { new CounterItem("in", "In") }, true);
            await Wrapper.AddUpdateCounters(region, camera, new[] { new CounterItem("out", "Out") }, false);
            // IsOver true stores an "over" threshold and false an "under" one.
            foreach (var t in thresholds)
                await Wrapper.AddUpdateThreshold(region, new ThresholdItem { Name = t.Name, Threshold = t.Threshold }, t.IsOver);

            var rtspMgr = _service.Container.Resolve<IRtspMgrSvc>();
            // The manager is stopped first, the region's cameras are added through ServiceMgrSvc's
            // private AddToRtspMgr by reflection, and the manager is then restarted, so it starts
            // with the camera set up above.
            await rtspMgr.Stop();
            await (Task)typeof(ServiceMgrSvc).GetMethod("AddToRtspMgr", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_service.Container.Resolve<IServiceMgrSvc>(), null);
            await rtspMgr.Start();
            return (region, info);
        }

        [Fact]
        public async Task Service_CountsCameraTotalsIntoTheRegionsOccupancyLog()
        {
            // The first document sets the baselines 10 in and 4 out. The next three add 2 in, then
            // 1 out, then 2 in, giving totals of 4 in and 1 out and an occupancy of 4 − 1 = 3,
            // which passes the "over" threshold of 2.
            var (region, info) = await StartCounting(("full", 2, true));
            var events = EventLines().Length;

            Send(info, Doc(Line("in", 10), Line("out", 4)), Doc(Line("in", 12), Line("out", 4)),
                Doc(Line("in", 12), Line("out", 5)), Doc(Line("in", 14), Line("out", 5)));

            // Waits for both the final in-total and a new event line, because the log and the
            // event file may be updated at different moments.
            Assert.True(await TaskExtensions.WaitForTruth(() => LogOf(region).TotalIn == 4 && EventLines().Length > events, TimeSpan.FromSeconds(10)));
            // Stopped before the final reads so that no late document changes the log while it is
            // checked.
            await _service.Container.Resolve<IRtspMgrSvc>().Stop();
            var log = LogOf(region);
            Assert.Equal((3, 4L, 1L), (log.Occupancy, log.TotalIn, log.TotalOut));
            // Only lines written after this test began are counted, and exactly one must be the
            // over event.
            Assert.Contains("occupancy_over", EventLines().Skip(events).Single());
        }

        [Fact]
        public async Task OutCounter_FloorsOccupancyAt0_CrossingUnderThresholdInjectsEvent_LocksOneLogAMinute()
        {
            // Baselines are 0 and 0. Then +2 in gives occupancy 2, and +5 out would give 2 − 5 =
            // −3, which is floored to 0. Total out still records all 5, and the drop below 1
            // injects the under event.
            var (region, info) = await StartCounting(("empty", 1, false));
            var events = EventLines().Length;

            Send(info, Doc(Line("in", 0), Line("out", 0)), Doc(Line("in", 2)), Doc(Line("out", 5)));

            Assert.True(await TaskExtensions.WaitForTruth(() => LogOf(region).TotalOut == 5 && EventLines().Length > events, TimeSpan.FromSeconds(10)));
            await _service.Container.Resolve<IRtspMgrSvc>().Stop();
            Assert.Equal((0, 2L), (LogOf(region).Occupancy, LogOf(region).TotalIn));
            Assert.Contains("occupancy_under", EventLines().Skip(events).Single());
            // The region's three logs in time order must be locked, locked, then unlocked.
            using (var ctx = new OccupancyContext(false))
                Assert.Equal("true,true,false", ctx.Database.SqlQuery<string>(
                    "SELECT string_agg(locked::text, ',' ORDER BY \"timestamp\") FROM occupancy_logs WHERE region_fk = @p0", region).Single());
        }

        // A camera's metadata document; the player sends each one as the camera would, and the pipeline passes a
        // document on once the next one begins.
        internal static string Doc(params string[] lines) => "<?xml version=\"1.0\"?><tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\" " +
            $"xmlns:pa=\"urn:schemas-pelco-com:onvif:advanced_analytics:1\">{string.Concat(lines)}</tt:MetadataStream>\n";

        /// <summary>
        /// The defaults (a person, UniDirectional, a Correction attribute with its leading space)
        /// build a line that passes the RTSP filter; each override makes one that fails it.
        /// </summary>
        internal static string Line(string id, long total, string type = "person", string kind = "UniDirectional", string corr = " Correction=\"0\"") =>
            $"<pa:ObjectLineCounterMetadata Id=\"{id}\" FriendlyName=\"{id}\" ObjectType=\"{type}\" Type=\"{kind}\"><pa:TotalCount{corr}>{total}</pa:TotalCount></pa:ObjectLineCounterMetadata>";

        /// <summary>
        /// The host is fixed to localhost; only the file path differs between endpoints.
        /// </summary>
        internal static RtspEndpointInfo NewEndpoint() => new RtspEndpointInfo { Host = "localhost", Endpoint = new Uri(Path.Combine(Dir, Guid.NewGuid() + ".xml")).AbsoluteUri };

        /// <summary>
        /// An empty document is appended after the given ones because a document is passed on only
        /// when the next one begins; without it, the last real document would never arrive.
        /// </summary>
        internal static void Send(RtspEndpointInfo info, params string[] docs) => File.AppendAllText(new Uri(info.Endpoint).LocalPath, string.Concat(docs) + Doc());

        [Fact]
        public async Task RtspSvc_IgnoresCountersFailingTheFilter()
        {
            var rtsp = _service.Container.Resolve<IRtspSvc>();
            var info = NewEndpoint();
            var received = new List<LineMetadata[]>();
            rtsp.MetaReceived += (s, lines) => received.Add(lines);
            await rtsp.Start(info);

            // The first document holds only a vehicle, so it raises nothing. In the second
            // document, b is BiDirectional, c has no Correction attribute and d is a vehicle, so
            // only a survives. That gives a single event holding "a:5".
            Send(info, Doc(Line("car", 1, type: "vehicle")),
                Doc(Line("a", 5), Line("b", 1, kind: "BiDirectional"), Line("c", 2, corr: ""), Line("d", 3, type: "vehicle")));

            Assert.True(await TaskExtensions.WaitForTruth(() => received.Count > 0, TimeSpan.FromSeconds(10)));
            await rtsp.Stop();
            Assert.Equal("a:5", received.Single().Select(l => $"{l.Id}:{l.Total}").Single());
        }

        [Fact]
        public async Task CameraModel_FirstTotalSetsBaselineAndLowerTotalAddsNothing()
        {
            // One enrolment of analytic "in" in the in direction; lines with other ids, such as
            // "other" below, are not counted.
            var enrollment = new CounterEnrollmentsDto { Region = new RegionDto { Id = Guid.NewGuid() }, Counter = new CounterDto { AnalyticId = "in", Direction = "in", Camera = new CameraDto() } };
            var info = NewEndpoint();
            var camera = new CameraModel(_service.Container.Resolve<IRtspSvc>(), new CameraModelData(new CameraDto(), new[] { enrollment }, new ThresholdDto[0], info));
            var deltas = new List<int>();
            camera.MetaReceived += (s, data) => deltas.Add(data.Delta);
            await camera.Start();

            // 10 sets the baseline with no delta, 12 gives 2, and 11 is lower, so it adds nothing
            // but becomes the new baseline; 14 then gives 14 − 11 = 3. That yields the deltas 2
            // and 3.
            Send(info, Doc(Line("in", 10)), Doc(Line("in", 12)), Doc(Line("in", 11)), Doc(Line("in", 14), Line("other", 9)));

            Assert.True(await TaskExtensions.WaitForTruth(() => deltas.Count == 2, TimeSpan.FromSeconds(10)));
            await camera.Stop();
            Assert.Equal(new[] { 2, 3 }, deltas);
        }
    }
}
