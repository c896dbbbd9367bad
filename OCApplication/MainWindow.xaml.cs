using Prism.Regions;
using System.Windows;
using NLog;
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
            regionManager.RegisterViewWithRegion("TopRegion", typeof(TopView));
            regionManager.RegisterViewWithRegion("MainRegion", typeof(LoginView));
            regionManager.RegisterViewWithRegion("BottomRegion", typeof(BottomView));
        }
    }
}
