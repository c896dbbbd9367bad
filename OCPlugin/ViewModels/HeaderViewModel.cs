/*
 * Exposes a close command that starts Pdk.RequestClose as a fire-and-forget task without awaiting
 * it.
 */
using OCCommon;
using OCCommon.Extensions;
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
            TaskExtensions.RunAsync(Pdk.RequestClose());
        }
    }
}
