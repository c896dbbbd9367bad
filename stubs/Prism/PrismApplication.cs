// Stand-in for Prism.Unity's PrismApplication: on startup builds the Unity container like PrismBootstrapper, creates
// the shell, sets the region manager on it, shows it, then initialises the modules.
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = PrismInitializer.CreateContainer(RegisterTypes, ConfigureModuleCatalog);
            Container = container;
            var shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, container.Resolve<IRegionManager>());
                MainWindow = shell;
                shell.Show();
            }
            container.Resolve<IModuleManager>().Run();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();
    }
}
