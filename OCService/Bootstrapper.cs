/*
 * Builds the Prism/Unity container for the service and registers every core service as a
 * singleton. Building starts with Run: Prism calls RegisterTypes and ConfigureModuleCatalog, then
 * CreateShell, which starts the module manager instead of opening a window. The constructor first
 * puts the bundled PostgreSQL binaries on PATH and installs a last-resort logger for unhandled
 * exceptions.
 */
using NLog;
using OCCommon;
using OCCommon.Types;
using OCService.Services.DataStore;
using OCService.Services.Mapper;
using OCService.Services.RtspMgr;
using OCService.Services.ServiceMgr;
using OCService.Services.WebServer;
using Prism.Modularity;
using Prism.Unity;
using System;
using System.IO;
using System.Windows;
using Prism.Ioc;

namespace OCService
{
    internal class Bootstrapper : PrismBootstrapper
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public Bootstrapper()
        {
            var path       = Environment.GetEnvironmentVariable("PATH");
            // Relative to the application base directory, not the working directory, so the lookup
            // does not depend on how the service was launched.
            var extraPaths = new[] {Path.Combine(Utils.BaseDir(), "Dependencies", "Postgresql", "bin")};

            // ReSharper disable once AssignNullToNotNullAttribute
            Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator.ToString(), extraPaths) + Path.PathSeparator + path + Path.PathSeparator);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        /// <summary>
        /// Builds the container only once per instance. A later call on the same bootstrapper, with
        /// Container already set, does nothing.
        /// </summary>
        public void Run()
        {
            if (Container == null)
                base.Run();
        }

        /// <summary>
        /// Each interface maps to one shared instance, so controllers and services that resolve the
        /// same interface share state.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IServiceMgrSvc, ServiceMgrSvc>();
            containerRegistry.RegisterSingleton<IDataStoreSvc, DataStoreSvc>();
            containerRegistry.RegisterSingleton<IDataStoreWrapperSvc, DataStoreWrapperSvc>();
            containerRegistry.RegisterSingleton<IWebServerSvc, WebServerSvc>();
            containerRegistry.RegisterSingleton<IMapperSvc, MapperSvc>();
            containerRegistry.RegisterSingleton<IRtspMgrSvc, RtspMgrSvc>();
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            base.ConfigureModuleCatalog(moduleCatalog);

            moduleCatalog.AddModule(new ModuleInfo(typeof (CommonModule)));
        }

        protected override DependencyObject CreateShell()
        {
            // Initializes the modules in the catalog, including CommonModule. Returning null means
            // no shell window is created, which suits a headless Windows service.
            Container.Resolve<IModuleManager>().Run();

            return null;
        }

        /// <summary>
        /// Logs exactly one error, using the most specific data available: an Exception with its
        /// stack, then a string payload, then the payload's type, then the sender's type, then a
        /// generic message.
        /// </summary>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception exception)
            {
                Log.Error(exception, $"Threw an unhandled exception! - Message - {exception.Message}");

                return;
            }

            if (e.ExceptionObject is string str)
            {
                Log.Error($"Threw an unhandled exception! - String - {str}");

                return;
            }

            if (e.ExceptionObject != null)
            {
                Log.Error($"Threw an unhandled exception! - Type - {e.ExceptionObject.GetType()}");

                return;
            }

            if (sender != null)
            {
                Log.Error($"Threw an unhandled exception - Sender - {sender.GetType()}");

                return;
            }

            Log.Error("Threw an unhandled exception! - No more info available.");
        }
    }
}
