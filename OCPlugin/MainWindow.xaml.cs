/*
 * Standalone window: loads the NLog configuration file, then registers PrimaryView to fill
 * PrimaryRegion when that region appears.
 */
using NLog;
using OCPlugin.Views;
using Pelco.Phoenix.Common.Dialogs;
using Prism.Regions;

namespace OCPlugin {
	internal partial class MainWindow : RegularWindow {
		public MainWindow(IRegionManager regionMgr) {
			InitializeComponent();
			LogManager.LoadConfiguration("NLog.config");
			regionMgr.RegisterViewWithRegion("PrimaryRegion", typeof(PrimaryView));
		}
	}
}
