/*
 * Top-level view: registers HeaderView and DashboardView for its two regions and attaches the
 * region manager to itself.
 */
using Prism.Regions;
using System.Windows.Controls;

namespace OCPlugin.Views {
	internal partial class PrimaryView : UserControl {
		public PrimaryView(IRegionManager regionMgr) {
			InitializeComponent();
			regionMgr.RegisterViewWithRegion("HeaderRegion", typeof(HeaderView));
			regionMgr.RegisterViewWithRegion("MainRegion", typeof(DashboardView));
			// In plugin mode there is no shell to carry the region manager, so this line is what
			// makes the regions declared in this view known to it.
			RegionManager.SetRegionManager(this, regionMgr);
		}
	}
}
