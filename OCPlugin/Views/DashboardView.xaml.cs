/*
 * Loads its XAML and registers three views with its named regions; Prism creates each view when
 * its region appears.
 */
using Prism.Regions;
using System.Windows.Controls;

namespace OCPlugin.Views {
	internal partial class DashboardView : UserControl {
		public DashboardView(IRegionManager regionMgr) {
			InitializeComponent();
			regionMgr.RegisterViewWithRegion("LiveRegion", typeof(DashboardLiveView));
			regionMgr.RegisterViewWithRegion("ReviewRegion", typeof(DashboardReviewView));
			regionMgr.RegisterViewWithRegion("SettingsRegion", typeof(SettingsView));
		}
	}
}
