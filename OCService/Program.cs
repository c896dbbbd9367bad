/*
 * Hosts the occupancy server as a Windows service. When a debugger is attached, Main instead runs
 * the same start path directly and keeps the process alive. Start builds the container, resolves
 * the service manager, reloads the NLog configuration and starts the services synchronously. Stop
 * shuts the service manager down.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading.Tasks;
using NLog;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCService.Services.ServiceMgr;
using Prism.Ioc;

namespace OCService
{
    public class OCService : ServiceBase
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private IServiceMgrSvc _serviceMgr;

        private System.ComponentModel.IContainer components;

        public OCService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Service Control Manager is not involved here, so after starting, the 24-hour delay
        /// keeps the process running long enough to debug it.
        /// </summary>
        public async Task OnStartDebug()
        {
            Log.Debug("Starting OccupancyServer in debug mode");

            OnStart(new string[] { });

            await Task.Delay(System.TimeSpan.FromHours(24));
        }

        protected override void OnStart(string[] args)
        {
            var bootstrapper = new Bootstrapper();
            
            bootstrapper.Run();

            // Must come after bootstrapper.Run, because Container is only populated once the
            // bootstrapper has run.
            _serviceMgr = bootstrapper.Container.Resolve<IServiceMgrSvc>();
            
            LogManager.LoadConfiguration("NLog.config");
            
            // Blocks until every managed service has started, because OnStart must return
            // synchronously to the Service Control Manager.
            TaskExtensions.RunSync(_serviceMgr.Start);
        }

        protected override void OnStop()
        {
            TaskExtensions.RunSync(_serviceMgr.Stop);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "OccupancyServer";
        }
    }

    internal static class Program
    {
        private static void Main()
        {
            OCService[] services = {new OCService()};

            if (Debugger.IsAttached)
            {
                TaskExtensions.RunSync(services[0].OnStartDebug);
            }
            else
            {
                ServiceBase.Run(services);
            }
        }
    }
}
