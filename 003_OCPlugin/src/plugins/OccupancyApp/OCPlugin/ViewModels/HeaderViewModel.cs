using OCCommon;
using OCCommon.Extensions;
using Pelco.Phoenix.Common.Pdk;
using Prism.Commands;

namespace OCPlugin.ViewModels
{
    internal class HeaderViewModel : BaseViewModel
    {
        public HeaderViewModel()
        {
            CloseCmd = new DelegateCommand(OnClose);
        }

        #region Properties

        public DelegateCommand CloseCmd { get; }
        #endregion

        private void OnClose()
        {
            TskExtensions.RunAsync(Pdk.RequestClose());
        }
    }
}
