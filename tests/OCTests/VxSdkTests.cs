using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OCCommon;
using OCCommon.Extensions;
using OCCommon.Services.Remoting.Types;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Services.VxSdk;
using OCCommon.Services.VxSdk.Types;
using Prism.Ioc;
using Unity;
using VxSdkNet;
using Xunit;

namespace OCTests
{
    // Every test class that sets VXSDK_* environment variables belongs to this collection.
    [Collection("VX stand-in")]
    public class VxSdkTests
    {
        /// <summary>
        /// One host whose version replaces VERSION, an administrator "admin" and an operator "op",
        /// and one camera with a video source carrying an enabled object line counter "line1" and a
        /// metadata source with a file endpoint.
        /// </summary>
        private const string System = "{Host:'localhost',Port:443,HostDevice:{Version:'VERSION'},Users:[" +
            "{Name:'admin',Password:'pw',Roles:[{Name:'administrator'}]},{Name:'op',Password:'pw',Roles:[{Name:'operator'}]}]," +
            "Devices:[{Id:'cam',Name:'Cam',Ip:'localhost',Type:'camera',State:'online',Manufacturer:'Pelco',DataSources:[" +
            "{Id:'cam-v',Type:'Video',AnalyticsEnabled:true,DataInterfaces:[{RenderType:'Video',Format:'H264'}]," +
            "AnalyticConfigs:[{AnalyticBehaviors:[{Id:'line1',Name:'Door',IsEnabled:true,ObjectLineCounter:{}}]}]}," +
            "{Id:'cam-m',Type:'Metadata',AnalyticsEnabled:true,DataInterfaces:[{RenderType:'Metadata',DataEndpoint:'file:///tmp/cam.xml'}]}]}]}";

        /// <summary>
        /// Static, so it is created once and holds every version's file and the events file for all
        /// tests in the class.
        /// </summary>
        private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vx-" + Guid.NewGuid())).FullName;

        private static readonly VxInfo Admin = new VxInfo { Host = "localhost", Port = 443, Username = "admin", Password = "pw" };

        /// <summary>
        /// For example "3.10" writes 3.10.json with HostDevice Version '3.10'. The variable is set
        /// before the service is resolved and used, so it points at this version.
        /// </summary>
        private static IVxSdkSvc NewVxSdk(string version = "3.11")
        {
            var file = Path.Combine(Dir, version + ".json");
            File.WriteAllText(file, System.Replace("VERSION", version));
            Environment.SetEnvironmentVariable("VXSDK_STANDIN_FILE", file);
            var registry = new UnityContainerExtension(new UnityContainer());
            new CommonModule().RegisterTypes(registry);
            return registry.Resolve<IVxSdkSvc>();
        }

        /// <summary>
        /// The handler is found by assembly-qualified name with its last two constructor arguments
        /// null; the tests call only CanLogin, IsVxCompatible and GetCameraAssociations on it.
        /// </summary>
        private static IServiceActions Handler(IVxSdkSvc vxSdk) => (IServiceActions)Activator.CreateInstance(
            Type.GetType("OCService.Services.ServiceMgr.Types.ServiceActionHandler, OCService"), vxSdk, null, null);

        [Fact]
        public async Task ForEachAsync_FailsWhenAnItemFails()
        {
            // The cast picks the Action overload; the second call uses the Task-returning one, and
            // both must surface the item's exception.
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                new[] { 1, 2 }.ForEachAsync((Action<int>)(i => throw new InvalidOperationException())));
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                new[] { 1, 2 }.ForEachAsync(i => Task.FromException(new InvalidOperationException())));
        }

        [Fact]
        public async Task CanAuthenticate_ChecksInfoAndCredentials()
        {
            var vxSdk = NewVxSdk();

            // A missing port fails on host and port before credentials are checked; a bad password
            // gives "UNAUTHORIZED"; success returns the user name.
            Assert.Equal((false, "Invalid VX host or port"), await vxSdk.CanAuthenticate(new VxInfo { Host = "localhost" }));
            Assert.Equal((false, "UNAUTHORIZED"), await vxSdk.CanAuthenticate(new VxInfo { Host = "localhost", Port = 443, Username = "admin", Password = "bad" }));
            Assert.Equal((true, "admin"), await vxSdk.CanAuthenticate(Admin));
        }

        [Fact]
        public void CanLoginAndIsVxCompatible_NeedAdministratorAndVx311()
        {
            var handler = Handler(NewVxSdk());
            var admin = new VideoXpertItem { Host = "localhost", Port = 443, Username = "admin", Password = "pw" };

            Assert.True(handler.CanLogin(admin));
            // "op" has only the operator role, so CanLogin refuses it; a 3.10 host is incompatible
            // where the default 3.11 passes.
            Assert.False(handler.CanLogin(new VideoXpertItem { Host = "localhost", Port = 443, Username = "op", Password = "pw" }));
            Assert.True(handler.IsVxCompatible(admin));
            Assert.False(Handler(NewVxSdk("3.10")).IsVxCompatible(admin));
        }

        [Fact]
        public async Task Login_AddsSituationsOnceAndInjectsValidEvents()
        {
            var vxSdk = NewVxSdk();
            var events = Path.Combine(Dir, "events.jsonl");
            Environment.SetEnvironmentVariable("VXSDK_EVENTS_FILE", events);
            var newEvent = new VxNewEvent { SituationType = Const.OccupancyOverSituation, GeneratorDeviceId = "cam", SourceDeviceId = "cam", Time = DateTime.UtcNow };

            // This failed login leaves the wrapper logged out, and the event injected next must
            // not reach the file, since exactly one line is expected at the end.
            await vxSdk.Login(new VxInfo { Host = "localhost", Port = 443, Username = "admin", Password = "bad" });
            Assert.False(vxSdk.IsLoggedIn);
            Assert.Equal("UNAUTHORIZED", vxSdk.LoginResult);
            await vxSdk.InjectEvent(newEvent);

            // Login, logout and login again must still leave exactly Const.Situations on the
            // system, compared in order at the end.
            await vxSdk.Login(Admin);
            await vxSdk.Logout();
            await vxSdk.Login(Admin);
            // An empty event is not written either; only the valid one yields the single line
            // containing "occupancy_over".
            await vxSdk.InjectEvent(new VxNewEvent());
            await vxSdk.InjectEvent(newEvent);

            Assert.Contains("occupancy_over", File.ReadAllLines(events).Single());
            var system = new VXSystem("localhost", 443, true, null);
            system.Login("admin", "pw");
            Assert.Equal(Const.Situations, system.GetSituations(null).Select(s => s.Type));
        }

        [Fact]
        public async Task SaveData_GetData_GetUser()
        {
            var vxSdk = NewVxSdk();
            // Before any login GetData returns null.
            Assert.Null(await vxSdk.GetData<string>("oc"));

            await vxSdk.Login(Admin);
            await vxSdk.SaveData("oc", "one");
            // A second save under the same key replaces the first value.
            await vxSdk.SaveData("oc", "two");

            Assert.Equal("two", await vxSdk.GetData<string>("oc"));
            Assert.Equal("admin", (await vxSdk.GetUser()).Name);
        }

        [Fact]
        public async Task Devices_DataSourcesAndLineCounters()
        {
            var vxSdk = NewVxSdk();
            await vxSdk.Login(Admin);

            Assert.Empty(await vxSdk.GetDevicesWithUnidirectionalLineCounters()); // no licensed feature in our data
            Assert.Empty(Handler(vxSdk).GetCameraAssociations());
            Assert.Equal("file:///tmp/cam.xml", (await vxSdk.GetMetadataDataSource("cam")).UnicastMetadataUrl);
            Assert.Equal(Primitives.DataSourceTypes.Video, (await vxSdk.GetDataSource("cam-v")).Type);

            var system = new VXSystem("localhost", 443, true, null);
            system.Login("admin", "pw");
            // Wrapping the raw device in VxDevice still finds "line1", although the
            // licensed-feature filter above returned nothing.
            var counters = await new VxDevice(vxSdk, system.GetDevices(null).Single()).GetUnidirectionalLineCounters();
            Assert.Equal("line1", counters.Single().Id);
        }
    }
}
