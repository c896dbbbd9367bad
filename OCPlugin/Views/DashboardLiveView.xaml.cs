/*
 * Code-behind for the live dashboard view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace OCPlugin.Views {
	internal partial class DashboardLiveView : UserControl {
		public DashboardLiveView() {
			InitializeComponent();
		}
	}
}
