/*
 * Sets up the Prism application that shows the configuration tool's main window and logs any
 * exception nobody catches. The constructor runs first, stretching tooltip display time and
 * hooking the AppDomain handler. Prism then calls ConfigureModuleCatalog and RegisterTypes before
 * CreateShell, so the common module and the two named views exist when the window is built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pelco.Phoenix.Common.Themes;

using NLog;

using OCApplication.Views;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;

using OCCommon;

namespace OCApplication
{
    public partial class App : PrismApplication
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Startup
        /// </summary>
        public App()
        {
            // Effectively disable Tooltip Time-out
            ToolTipService.ShowDurationProperty.OverrideMetadata(
                typeof(DependencyObject),
                new FrameworkPropertyMetadata(Int32.MaxValue));

            // The handler only logs; it does not keep the process alive after the exception.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        /// <summary>
        /// Start window
        /// </summary>
        protected override Window CreateShell()
        {
            // Modules are started before the shell is resolved, so their registrations are in
            // place when MainWindow and its views are built.
            Container.Resolve<IModuleManager>().Run();
            // Theme dictionaries are merged before MainWindow is resolved, so its styles resolve
            // when its XAML loads.
            ThemeHelper.ImportGlobalResourceDictionaries(Application.Current.Resources);
            ThemeHelper.AddMergedDictionaries(Application.Current.Resources, UriKind.Relative, "/Resources/Styles.xaml");
            return Container.Resolve<MainWindow>();
        }

        /// <summary>
        /// Configure Prism
        /// </summary>
        /// <param name="moduleCatalog"></param>
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            base.ConfigureModuleCatalog(moduleCatalog);
            moduleCatalog.AddModule(new ModuleInfo(typeof(CommonModule)));
        }

        protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
            // These strings must match the names BottomViewModel passes to RequestNavigate, or
            // navigation to that page finds no view.
            containerRegistry.RegisterForNavigation<LoginView>("LoginView");
            containerRegistry.RegisterForNavigation<ConfigView>("ConfigView");
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so each case is logged in the most
            // detailed form it allows, falling back to the sender type.
            if (e.ExceptionObject is Exception exception)
            {
                Log.Error(exception, "Threw an unhandled exception! - Message - " + exception.Message);
            }
            else if (e.ExceptionObject is string)
            {
                Log.Error("Threw an unhandled exception! - String - " + e.ExceptionObject);
            }
            else if (e.ExceptionObject != null)
            {
                Log.Error($"Threw an unhandled exception! - Type - {e.ExceptionObject.GetType()}");
            }
            else if (sender != null)
            {
                Log.Error($"Threw an unhandled exception - Sender - {sender.GetType()}");
            }
            else
            {
                Log.Error("Threw an unhandled exception! - No more info available.");
            }
        }
    }
}
