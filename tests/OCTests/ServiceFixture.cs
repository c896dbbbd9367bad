using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using OCService;
using OCService.Properties;
using OCService.Services.DataStore;
using Prism.Ioc;
using Xunit;

namespace OCTests
{
    // The service as Bootstrapper builds it, with its own PostgreSQL started once (DataStoreSvc.Start) on a fresh
    // data folder and free ports, so a service started by a test (defaults 55432, 5443) does not clash.
    public class ServiceFixture : IDisposable
    {
        public static readonly ushort PostgreSqlPort = FreePort(), WebAppPort = FreePort();

        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "ocdata-" + Guid.NewGuid());

        public ServiceFixture()
        {
            Settings.Default["PostgreSqlRelDir"] = DataDir;
            Settings.Default["PostgreSqlPort"] = PostgreSqlPort;
            Settings.Default["WebAppPort"] = WebAppPort;
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
            Container = bootstrapper.Container;
            DataStore.Start().Wait();
        }

        public IContainerProvider Container { get; }

        internal IDataStoreSvc DataStore => Container.Resolve<IDataStoreSvc>();

        private static ushort FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return (ushort)port;
        }

        public void Dispose()
        {
            DataStore.Stop().Wait();
            Directory.Delete(DataDir, true);
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
