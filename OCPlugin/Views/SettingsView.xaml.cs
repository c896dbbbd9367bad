/*
 * Code-behind for the view that DashboardView places in SettingsRegion; it only loads its XAML.
 */
using OCCommon.Types;
using OCPlugin.Services.OCApi;
using OCPlugin.Types;
using OCPlugin.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace OCPlugin.Views
{
    internal partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
