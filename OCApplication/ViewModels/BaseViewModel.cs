/*
 * Shared base for the view models, giving them bindable IsLoaded and ErrorMsg properties,
 * container-resolved services, a confirmation dialog and the remote object from the Windows
 * service. GetClientObject stores that object in a static field, so one successful call serves
 * every view model. Subclasses override RaiseCanExecuteChanged and the navigation hooks as needed.
 */
using System;
using System.Threading.Tasks;

using NLog;

using OCApplication.Views;

using OCCommon.Services.Remoting;
using OCCommon.Services.Remoting.Types;

using Pelco.Phoenix.Common.Dialogs;

using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace OCApplication.ViewModels
{
    /// <summary>
    /// Base for ViewModels, implements INotifyPropertyChanged
    /// </summary>
    abstract class BaseViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Each access asks the container again instead of keeping an injected instance.
        /// </summary>
        protected IRemotingSvc Remoting => ContainerLocator.Container.Resolve<IRemotingSvc>();
        protected IEventAggregator Aggregator => ContainerLocator.Container.Resolve<IEventAggregator>();
        protected IRegionManager RegionMgr => ContainerLocator.Container.Resolve<IRegionManager>();

        /// <summary>
        /// Static, so every view model sees the same object; it stays null until GetClientObject
        /// finishes.
        /// </summary>
        protected static SharedObject _sharedObject;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private bool _isLoaded;
        private string _errorMsg;

        protected BaseViewModel() => IsLoaded = true;

        public bool IsLoaded
        {
            get => _isLoaded;
            set => SetProperty(ref _isLoaded, value);
        }

        public string ErrorMsg
        {
            get => _errorMsg;
            set => SetProperty(ref _errorMsg, value);
        }

        protected virtual void RaiseCanExecuteChanged()
        {
        }

        /// <summary>
        /// Polls once a second until the remoting service returns a non-null object, logging and
        /// retrying on exceptions. With no cancellation, the task does not complete while the
        /// service stays unreachable.
        /// </summary>
        protected async Task GetClientObject()
        {
            SharedObject sharedObject = null;
            while(sharedObject == null)
            {
                try
                {
                    sharedObject = await Remoting.ClientGetObject(Types.Const.RemotingAppId);
                }
                catch(Exception e)
                {
                    Log.Error(e, "Threw while GetClientObject");
                }

                if(sharedObject == null)
                    await Task.Delay(TimeSpan.FromSeconds(1));
            }

            _sharedObject = sharedObject;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext) { }

        /// <summary>
        /// Returning true lets the region reuse the existing view instance instead of creating a
        /// new one.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public virtual void OnNavigatedFrom(NavigationContext navigationContext) { }

        /// <summary>
        /// Returns true only when the dialog result is true, meaning OK was chosen; Cancel or
        /// closing the dialog gives false.
        /// </summary>
        protected bool ShowDialog(string title, string text)
        {
            var dialog = new ConfirmationDialog(
                new ConfirmationDialogViewModel(title, 
                    text,
                    new DialogButtonModel("Cancel", null, null, false, true),
                    new DialogButtonModel("OK", null, null, true, false)));

            return dialog.ShowDialog() == true;
        }

    }
}
