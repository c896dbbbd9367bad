// Stand-in for Prism.Core's module system (Prism.Modularity): modules register their types, then are initialised once.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public class ModuleInfo
    {
        public ModuleInfo(Type moduleType) => ModuleType = moduleType;

        public Type ModuleType { get; }

        public bool IsInitialized { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        IModuleCatalog AddModule(ModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules => _modules;

        public IModuleCatalog AddModule(ModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo);
            return this;
        }
    }

    public interface IModuleManager
    {
        void Run();
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _catalog;
        private readonly IContainerExtension _container;

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            _catalog = catalog;
            _container = container;
        }

        public void Run()
        {
            foreach (var info in _catalog.Modules)
            {
                if (info.IsInitialized) continue;
                info.IsInitialized = true;
                // This stub creates the module with Activator, so the module needs a parameterless
                // constructor. Prism resolves modules from the container, which lets them take
                // constructor dependencies.
                var module = (IModule) Activator.CreateInstance(info.ModuleType);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
            }
        }
    }
}
