/*
 * Handles the VideoXpert login form. At start it waits for GetClientObject and loads any stored
 * VideoXpert settings from the service into LoginModel, with IsLoaded false until that ends.
 * Saving checks credentials and then version compatibility, sets the matching error message and
 * publishes the outcome with the item on CanPrimaryEvent. IsLoaded also gates focus requests and
 * is false while a save runs.
 */
using NLog;
using OCApplication.Events;
using OCApplication.Events.Types;
using OCApplication.Extensions;
using OCApplication.Models;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.Remoting.Types;
using Pelco.Phoenix.Common.Components;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace OCApplication.ViewModels
{
    internal class LoginViewModel : BaseViewModel
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Subscribed in the constructor; its TestEvent only writes a debug log line.
        /// </summary>
        private EventProxy _eventProxy;

        private String CredentialsInvalidMsg = "A connection could not be established. Please check credentials and try again.";
        private String VxVersionInvalidMsg = "Unable to connect to this version of VideoXpert, please ensure you're connecting to version 3.11 or higher.";
        private String WindowsServiceErrorMsg = "Unable to connect to the Windows service, the service didn't respond. Please ensure the service is running.";

        #region Props
        private bool _isLoggedIn;
        /// <summary>
        /// Kept from the last save so the password box can be cleared on later navigation; null
        /// before the first save.
        /// </summary>
        private IHaveMaskedText _maskedText;
        /// <summary>
        /// Setting it re-evaluates the commands through SetProperty's callback.
        /// </summary>
        public bool IsLoggedIn { get { return _isLoggedIn; } set { SetProperty(ref _isLoggedIn, value, RaiseCanExecuteChanged); } }
        #endregion

        #region PublicProps
        public DelegateCommand<IInputElement> FocusCmd { get; }
        public DelegateCommand<IHaveMaskedText> SaveCmd { get; }

        public LoginModel Model { get; }
        #endregion

        public LoginViewModel()
        {
            IsLoaded = false;
            Model = new LoginModel();
            FocusCmd = new DelegateCommand<IInputElement>(OnFocus);
            SaveCmd = new DelegateCommand<IHaveMaskedText>(OnSave);

            _eventProxy = new EventProxy();
            _eventProxy.TestEvent += EventProxy_TestEvent;

            Init().RunAsync();
        }

        /// <summary>
        /// Model keeps its defaults when the service returns no stored VideoXpert settings;
        /// IsLoaded turns true either way.
        /// </summary>
        private async Task Init()
        {
            await GetClientObject();

            var dto = await Task.Run(() => _sharedObject.ServiceActions.GetVideoXpert());
            if (dto != null)
            {
                Model.Update(dto.ToLoginModel());
            }

            IsLoaded = true;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            _maskedText?.Clear();
        }

        protected override void RaiseCanExecuteChanged()
        {
            base.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Clears any earlier error and reads the password from the masked control, then waits up
        /// to ten seconds for the service connection; a timeout reports the service error and
        /// stops. Compatibility is checked only after a successful login, so CanLogin true with
        /// IsVxCompatible false yields false and the version message.
        /// </summary>
        private async void OnSave(IHaveMaskedText maskedText)
        {
            IsLoaded = false;
            ErrorMsg = null;
            _maskedText = maskedText;
            Model.Password = _maskedText.MaskedText;

            var sharedObjectRdy = await TaskExtensions.WaitForTruth(()=>
            {
                if (_sharedObject != null)
                    return true;
                return false;
            }, TimeSpan.FromSeconds(10));

            if(!sharedObjectRdy)
            {
                ErrorMsg = WindowsServiceErrorMsg;
                IsLoaded = true;
                Log.Warn(WindowsServiceErrorMsg);
                return;
            }

            var vxItem = Model.ToVxItem();
            var result = await Task.Run(() => _sharedObject.ServiceActions.CanLogin(vxItem));
            if (result)
            {
                result = await Task.Run(() => _sharedObject.ServiceActions.IsVxCompatible(vxItem));
                if (!result)
                {
                    ErrorMsg = VxVersionInvalidMsg;
                }
            }
            else
            {
                ErrorMsg = CredentialsInvalidMsg;
            }

            // The event fires after every save, success or not, carrying the item that was tried.
            IsLoggedIn = result;
            Aggregator.GetEvent<CanPrimaryEvent>().Publish(new WizardEventArgs(IsLoggedIn, vxItem));
            IsLoaded = true;
        }

        /// <summary>
        /// Waits up to 30 seconds for loading to finish, then focuses the element even if the wait
        /// timed out.
        /// </summary>
        private async void OnFocus(IInputElement element)
        {
            await TaskExtensions.WaitForTruth(() => IsLoaded, TimeSpan.FromSeconds(30));

            System.Windows.Input.Keyboard.Focus(element);
        }

        private void EventProxy_TestEvent(object sender, EventArgs e)
        {
            Log.Debug("Event from service!");
        }
    }
}
