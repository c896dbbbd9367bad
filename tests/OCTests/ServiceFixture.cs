using System;
using System.IO;
using OCService;
using OCService.Properties;
using OCService.Services.DataStore;
using Prism.Ioc;
using Xunit;

namespace OCTests
{
    // The service as Bootstrapper builds it, with its own PostgreSQL started once (DataStoreSvc.Start) on a fresh
    // data folder and ports of its own, so a service started by a test (defaults 55432, 5443) does not clash.
    public class ServiceFixture : IDisposable
    {
        public const ushort PostgreSqlPort = 55433, WebAppPort = 55443;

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
