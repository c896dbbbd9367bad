/*
 * Builds the main window, loads the logging configuration and fills the top, main and bottom
 * regions with their starting views.
 */
using Prism.Regions;
using System.Windows;
using NLog;
using OCApplication.Types;
using OCApplication.Views;
using Pelco.Phoenix.Common.Dialogs;

namespace OCApplication
{
    public partial class MainWindow : RegularWindow
    {
        public MainWindow(IRegionManager regionManager)
        {
            InitializeComponent();
            LogManager.LoadConfiguration("NLog.config");
            RegionManager.SetRegionManager(this, regionManager);
            regionManager.RegisterViewWithRegion(Const.TopRegion, typeof(TopView));
            // LoginView is the first main-region view, matching page 0 in BottomViewModel.
            regionManager.RegisterViewWithRegion(Const.MainRegion, typeof(LoginView));
            regionManager.RegisterViewWithRegion(Const.BottomRegion, typeof(BottomView));
        }
    }
}
