/*
 * Drives the bottom bar of a wizard whose Continue/Done and Back buttons move the main region
 * between the login page and the config page. Pages announce through CanPrimaryEvent whether
 * Continue may be pressed; the last announcement is held and passed on as a navigation parameter.
 * Logging out goes back one page, and pressing Done on the config page asks to restart the Windows
 * service.
 */
using NLog;
using OCApplication.Events;
using OCApplication.Events.Types;
using OCApplication.Types;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace OCApplication.ViewModels
{
    class BottomViewModel : BaseViewModel
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public DelegateCommand PrimaryCmd { get; }
        public DelegateCommand SecondaryCmd { get; }

        private string _version;
        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        /// <summary>
        /// Wizard step: 0 shows LoginView, 1 shows ConfigView, and 2 only triggers the restart
        /// prompt before being set back to 1.
        /// </summary>
        private ushort _page;
        public bool FirstScreen => _page == 0;
        public string PrimaryText => FirstScreen ? "Continue" : "Done";
        public string SecondaryText => FirstScreen ? string.Empty : "Back";

        private WizardEventArgs _wizardArgs;
        public BottomViewModel()
        {
            // Primary is enabled only while the last CanPrimaryEvent said Can is true; Navigate
            // clears it, so each page must announce again.
            PrimaryCmd = new DelegateCommand(OnPrimary, () => _wizardArgs is { Can: true });
            SecondaryCmd = new DelegateCommand(OnSecondary);

            // Handlers run on the UI thread, and true keeps a strong reference to this subscriber.
            Aggregator.GetEvent<CanPrimaryEvent>().Subscribe(OnCanPrimaryEvent, ThreadOption.UIThread, true);
            Aggregator.GetEvent<NavigateBack>().Subscribe(OnNavigateBack, ThreadOption.UIThread, true);
            Aggregator.GetEvent<LoginEvent>().Subscribe(OnLoginEvent, ThreadOption.UIThread, true);

            Version = Utils.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void OnPrimary()
        {
            _page++;
            Navigate();
        }

        private void OnSecondary()
        {
            _page--;
            _wizardArgs = null;
            Navigate();
        }

        private void OnCanPrimaryEvent(WizardEventArgs args)
        {
            _wizardArgs = args;
            RaiseCanExecuteChanged();
        }

        private void OnNavigateBack() => OnSecondary();

        private void OnLoginEvent(LoginEventArgs args)
        {
            // Only a logout event moves the wizard; a login event is ignored here.
            if (!args.IsLoggedIn)
                OnNavigateBack();
        }

        /// <summary>
        /// Buttons, button captions and FirstScreen all depend on _page and _wizardArgs, so each
        /// change to them is published together.
        /// </summary>
        protected override void RaiseCanExecuteChanged()
        {
            base.RaiseCanExecuteChanged();
            PrimaryCmd.RaiseCanExecuteChanged();
            SecondaryCmd.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(FirstScreen));
            RaisePropertyChanged(nameof(PrimaryText));
            RaisePropertyChanged(nameof(SecondaryText));
        }

        private void Navigate()
        {
            // The pending args reach the target view under the key "WizardEventArgs" and are then
            // cleared, disabling Primary until the new page reports.
            var parameters = new NavigationParameters { { nameof(WizardEventArgs), _wizardArgs } };
            _wizardArgs = null;
            RaiseCanExecuteChanged();

            if(_page == 0)
                RegionMgr.RequestNavigate(Const.MainRegion, "LoginView", parameters);
            else if(_page == 1)
                RegionMgr.RequestNavigate(Const.MainRegion, "ConfigView", parameters);
            else if(_page == 2)
            {
                // Example: Done on ConfigView raises _page from 1 to 2; it is reset to 1 so the
                // view stays on ConfigView, and the restart runs only if OK is chosen.
                _page = 1;
                if(_sharedObject != null)
                {
                    if(ShowDialog("Confirm", "Are you sure you would like to restart the system using the configured settings?"))
                        _sharedObject.ServiceActions.Restart();
                }
                else
                {
                    // Reached when GetClientObject has not yet stored the service object.
                    Log.Error($"Unable to tell the windows service to restart with new settings, service incommunicado");
                    ShowDialog("Failure",
                        "Unable to communicate with the Windows service, please ensure it's running.");
                }
            }
        }
    }
}
