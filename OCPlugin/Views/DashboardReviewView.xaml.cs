/*
 * Code-behind that only loads the control's XAML-defined content when the control is constructed.
 */
using System.Windows.Controls;

namespace OCPlugin.Views {
	internal partial class DashboardReviewView : UserControl {
		public DashboardReviewView() {
			InitializeComponent();
		}
	}
}
