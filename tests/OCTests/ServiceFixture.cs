using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Services.VxSdk;
using OCCommon.Services.VxSdk.Types;
using OCService;
using OCService.Properties;
using OCService.Services.DataStore;
using OCService.Services.WebServer;
using Prism.Ioc;
using Xunit;

namespace OCTests
{
    // The service as Bootstrapper builds it, with its own PostgreSQL started once (DataStoreSvc.Start) on a fresh
    // data folder and free ports, so a service started by a test (defaults 55432, 5443) does not clash.
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Static so test classes can build URLs from these ports in field initializers, before a
        /// fixture instance exists.
        /// </summary>
        public static readonly ushort PostgreSqlPort = FreePort(), WebAppPort = FreePort();

        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "ocdata-" + Guid.NewGuid());

        public ServiceFixture()
        {
            // Set before Run, so the services the bootstrapper builds use this data folder and
            // these ports.
            Settings.Default["PostgreSqlRelDir"] = DataDir;
            Settings.Default["PostgreSqlPort"] = PostgreSqlPort;
            Settings.Default["WebAppPort"] = WebAppPort;
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
            Container = bootstrapper.Container;
            // Blocks, as a constructor cannot await; xUnit builds this fixture once for the whole
            // collection.
            DataStore.Start().Wait();
        }

        public IContainerProvider Container { get; }

        internal IDataStoreSvc DataStore => Container.Resolve<IDataStoreSvc>();

        // Logs the service in to a VX stand-in with user admin/pw and these devices (a JSON array).
        internal async Task LoginToVx(string devices = "[]")
        {
            var vxFile = Path.Combine(Path.GetTempPath(), "vx-" + Guid.NewGuid() + ".json");
            File.WriteAllText(vxFile, "{Host:'localhost',Port:443,Users:[{Name:'admin',Password:'pw',Roles:[{Name:'administrator'}]}],Devices:" + devices + "}");
            // Process-wide; set before the login below so that login uses this file.
            Environment.SetEnvironmentVariable("VXSDK_STANDIN_FILE", vxFile);
            var vx = Container.Resolve<IVxSdkSvc>();
            // Logging out first makes each call a fresh login, since tests call this again on the
            // shared container.
            await vx.Logout();
            await vx.Login(new VxInfo { Host = "localhost", Port = 443, Username = "admin", Password = "pw" });
        }

        // Logged in to the VX stand-in, a region enrolled as the configurator enrolls it, and the web server started
        // as ServiceMgrSvc starts it.
        internal async Task<Guid> StartWithRegion(string name, int maxOccupancy, OccupancyLogItem log)
        {
            await LoginToVx();
            var wrapper = Container.Resolve<IDataStoreWrapperSvc>();
            // Each call adds another region; callers go by the returned id.
            var region = (await wrapper.AddUpdateRegion(new RegionItem { Name = name, MaxOccupancy = maxOccupancy })).Id.Value;
            await wrapper.AddUpdateOccupancyLog(region, log);
            await wrapper.AddUpdateCounters(region, new CameraItem { VxDeviceId = "cam", Name = "Cam", Host = "localhost", Port = 80 },
                new[] { new CounterItem("in", "In") }, true);
            await Container.Resolve<IWebServerSvc>().Start();
            return region;
        }

        private static ushort FreePort()
        {
            // Port 0 lets the OS pick an unused port; the listener is stopped so the service can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return (ushort)port;
        }

        public void Dispose()
        {
            // The database is stopped first, as its files in DataDir are in use while it runs.
            DataStore.Stop().Wait();
            Directory.Delete(DataDir, true);
        }
    }

    /// <summary>
    /// Classes in this collection share one fixture, and xUnit never runs them in parallel with
    /// each other.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
