/*
 * Standalone entry point: after base startup, runs a new Bootstrapper, which builds and shows the
 * main window.
 */
using NLog;
using System.Windows;

namespace OCPlugin {
	public partial class App : Application {
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		protected override void OnStartup(StartupEventArgs e) {
			base.OnStartup(e);

			Bootstrapper bootstrapper = new Bootstrapper();
			bootstrapper.Run();

			Log.Debug("Started");
		}
	}
}
