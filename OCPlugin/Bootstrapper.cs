/*
 * Prism bootstrapper used by both the standalone App and the hosted Plugin. The constructor sets
 * the theme preset, the tooltip duration and crash logging. Run then registers three singleton
 * services, adds CommonModule and calls CreateShell. CreateShell starts the modules, merges the
 * resource dictionaries, fills the FluentPalette from them and from fixed values, and resolves
 * MainWindow only outside plugin mode.
 */
using NLog;
using OCCommon;
using OCPlugin.Services.InfoStore;
using OCPlugin.Services.OCApi;
using OCPlugin.Services.Pdk;
using OCPlugin.Types;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace OCPlugin {
	class Bootstrapper : PrismBootstrapper {
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Container is only set once Run has executed, so Plugin checks this to run the
		/// bootstrapper at most once.
		/// </summary>
		public bool HasRun => Container != null;

		public Bootstrapper() {
			FluentPalette.LoadPreset(FluentPalette.ColorVariation.Light);
			// Overriding the metadata for DependencyObject gives every tooltip in the process a
			// show duration of int.MaxValue milliseconds.
			ToolTipService.ShowDurationProperty.OverrideMetadata(
				typeof(DependencyObject), new FrameworkPropertyMetadata(int.MaxValue));
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
		}

		/// <summary>
		/// Registered as singletons, so every view model that resolves these interfaces through
		/// ContainerLocator shares one instance.
		/// </summary>
		protected override void RegisterTypes(IContainerRegistry containerRegistry) {
			containerRegistry.RegisterSingleton<IOCApiSvc, OCApiSvc>();
			containerRegistry.RegisterSingleton<IPdkSvc, PdkSvc>();
			containerRegistry.RegisterSingleton<IInfoStoreSvc, InfoStoreSvc>();
		}

		protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) {
			base.ConfigureModuleCatalog(moduleCatalog);
			moduleCatalog.AddModule(new ModuleInfo(typeof(CommonModule)));
		}

		protected override DependencyObject CreateShell() {
			DependencyObject result = null;
			// Starts the modules before the resources are merged and the shell is resolved, so
			// CommonModule is initialized before anything below runs.
			Container.Resolve<IModuleManager>().Run();
			Pelco.Phoenix.Common.Themes.ThemeHelper.ImportGlobalResourceDictionaries(Application.Current.Resources);
			string[] resource = {
				"/Resources/Images.xaml",
				"/Resources/Telerik.xaml",
				"/Resources/Styles.xaml",
			};
			foreach (string file in resource) {
				ResourceDictionary dict = new ResourceDictionary();
				dict.Source = new Uri(file, UriKind.Relative);
				Application.Current.Resources.MergedDictionaries.Add(dict);
			}

			// FindResource throws if a key is missing, so these lookups depend on the dictionaries
			// merged above, and each value must be a Color for the cast to succeed.
			FluentPalette.Palette.AccentColor = (System.Windows.Media.Color)Application.Current.FindResource("ColorActiveA");
			FluentPalette.Palette.AccentFocusedColor = (System.Windows.Media.Color)Application.Current.FindResource("ChartFillColor");
			FluentPalette.Palette.AccentPressedColor = (System.Windows.Media.Color)Application.Current.FindResource("ChartFillColor");
			FluentPalette.Palette.AccentMouseOverColor = (System.Windows.Media.Color)Application.Current.FindResource("ColorC4");
			// The remaining palette entries come from fixed numbers converted by
			// Utils.ColorFromLong rather than from resources.
			FluentPalette.Palette.MainColor = Utils.ColorFromLong(872415231);
			FluentPalette.Palette.MarkerColor = Utils.ColorFromLong(4294967295);
			FluentPalette.Palette.MarkerInvertedColor = Utils.ColorFromLong(4294967295);
			FluentPalette.Palette.MouseOverColor = Utils.ColorFromLong(1291845631);
			FluentPalette.Palette.PressedColor = Utils.ColorFromLong(654311423);
			FluentPalette.Palette.PrimaryColor = Utils.ColorFromLong(1728053247);
			FluentPalette.Palette.PrimaryBackgroundColor = Utils.ColorFromLong(4278190080);
			FluentPalette.Palette.PrimaryMouseOverColor = Utils.ColorFromLong(4294967295);
			FluentPalette.Palette.AlternativeColor = Utils.ColorFromLong(4281019179);
			FluentPalette.Palette.ComplementaryColor = Utils.ColorFromLong(4281545523);
			FluentPalette.Palette.IconColor = Utils.ColorFromLong(3439329279);
			FluentPalette.Palette.ReadOnlyBorderColor = Utils.ColorFromLong(4283190348);
			FluentPalette.Palette.BasicColor = Utils.ColorFromLong(1291845631);

			// In plugin mode no window is created and null is returned, and the host gets its UI
			// from Plugin.CreateControl instead.
			if (!Utils.IsPlugin) {
				result = Container.Resolve<MainWindow>();
			}
			return result;
		}

		protected override void InitializeShell(DependencyObject shell) {
			base.InitializeShell(shell);
			Application.Current.MainWindow = (Window)shell;
			Application.Current.MainWindow.Show();
		}

		/// <summary>
		/// Only logs, using the most detailed form available: the exception with its message, a
		/// string payload, the payload type, the sender type, or a bare message.
		/// </summary>
		private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e) {
			Exception ex = e.ExceptionObject as Exception;
			if (ex != null) {
				Log.Error(ex, "Threw an unhandled exception! - Message - " + ex.Message);
				return;
			}

			string msg = e.ExceptionObject as string;
			if (msg != null) {
				Log.Error("Threw an unhandled exception! - String - " + msg);
				return;
			}

			if (e.ExceptionObject != null) {
				Log.Error($"Threw an unhandled exception! - Type - {e.ExceptionObject.GetType()}");
				return;
			}

			if (sender != null) {
				Log.Error($"Threw an unhandled exception - Sender - {sender.GetType()}");
			}
			else {
				Log.Error("Threw an unhandled exception! - No more info available.");
			}
		}
	}
}
