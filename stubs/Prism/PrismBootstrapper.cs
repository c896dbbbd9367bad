// Stand-in for Prism.Unity's PrismBootstrapper: builds the Unity container, registers Prism's services and the
// application's types, fills the module catalog, creates and initialises the shell, then initialises the modules.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;

namespace Prism.Unity
{
    public abstract class PrismBootstrapper
    {
        public IContainerProvider Container { get; private set; }

        public void Run()
        {
            var container = PrismInitializer.CreateContainer(RegisterTypes, ConfigureModuleCatalog);
            Container = container;
            var shell = CreateShell();
            // Unlike Prism's bootstrapper, Run does not set the region manager on the shell, so
            // regions inside it fall back to the container's manager when they load.
            if (shell != null) InitializeShell(shell);
            container.Resolve<IModuleManager>().Run();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell(DependencyObject shell)
        {
        }
    }

    internal static class PrismInitializer
    {
        public static IContainerExtension CreateContainer(System.Action<IContainerRegistry> registerTypes, System.Action<IModuleCatalog> configureCatalog)
        {
            var container = new UnityContainerExtension(new UnityContainer());
            ContainerLocator.SetContainerExtension(container);
            var catalog = new ModuleCatalog();
            container.RegisterInstance<IContainerExtension>(container);
            container.RegisterInstance<IModuleCatalog>(catalog);
            container.RegisterSingleton<IModuleManager, ModuleManager>();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            registerTypes(container);
            configureCatalog(catalog);
            return container;
        }
    }
}
