/*
 * Loads the stored endpoint settings and the assembly version on construction, then reports
 * logged-in once OCApi has started. Save stores the entered endpoint, tries a login with it, and
 * publishes AuthChanged so the dashboards reload. A property observer on IsUpdating disables Save
 * while a save is running.
 */
using OCCommon;
using OCPlugin.Events;
using OCPlugin.Services.InfoStore.Types;
using Pelco.Phoenix.Common.Components;
using Pelco.Phoenix.Common.Util;
using Prism.Commands;
using System;
using System.Threading.Tasks;
using OCPlugin.Types;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;

namespace OCPlugin.ViewModels
{
    internal class SettingsViewModel : BaseViewModel
    {
        private string _version;
        private string _host;
        private ushort _port;
        private string _username;
        private string _password;
        private bool _isLoggedIn;
        private readonly PropertyObserver<BaseViewModel> _baseObserver;

        public SettingsViewModel()
        {
            _baseObserver = new PropertyObserver<BaseViewModel>(this);
            _baseObserver.RegisterHandler(b => b.IsUpdating, _ => UpdatingChanged());

            SaveCmd = new DelegateCommand<IHaveMaskedText>(OnSave, _ => !IsUpdating);

            // This default port is kept only when there is no stored endpoint; Init overwrites it
            // otherwise.
            Port = 5443;

            TaskExtensions.RunAsync(Init());
        }

        #region Properties

        public DelegateCommand<IHaveMaskedText> SaveCmd { get; }

        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        public string Host
        {
            get => _host;
            set => SetProperty(ref _host, value);
        }

        public ushort Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set => SetProperty(ref _isLoggedIn, value);
        }

        #endregion

        private async Task Init()
        {
            var endpoint = await InfoStore.GetOcEndpointInfo();

            if (endpoint != null)
            {
                Host = endpoint.Host;
                Port = endpoint.Port;
                Username = endpoint.Username;
                Password = endpoint.Password;
            }

            Version = Utils.GetExecutingAssembly().GetName().Version.ToString();

            // The result of waiting up to 365 days for OCApi.IsStarted to become true, so the flag
            // turns on whenever the API starts.
            IsLoggedIn = await TaskExtensions.WaitForTruth(() => OCApi.IsStarted, TimeSpan.FromDays(365));
        }

        private void UpdatingChanged()
        {
            SaveCmd.RaiseCanExecuteChanged();
        }

        private async void OnSave(IHaveMaskedText maskedText)
        {
            IsUpdating = true;

            // The password is taken from the control passed as the command parameter, not from the
            // bound property.
            Password = maskedText.MaskedText;

            var endpoint = new OCEndpointInfo
            {
                Host = Host,
                Port = Port,
                Username = Username,
                Password = Password
            };

            await InfoStore.SetOcEndpointInfo(endpoint);

            // The endpoint is stored before the login attempt, so it is kept even if the login
            // fails.
            IsLoggedIn = await Utils.TryLogin(InfoStore, OCApi);

            IsUpdating = false;

            // This is published after IsUpdating is reset, so every AuthChanged subscriber reloads
            // or clears its data with the new credentials.
            Aggregator.GetEvent<AuthChanged>().Publish();
        }
    }
}
