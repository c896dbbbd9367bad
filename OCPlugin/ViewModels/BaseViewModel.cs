/*
 * Common base for view models. Services are resolved from the container on each property access,
 * and the selected region is shared by every instance through a static field and a static event.
 */
using OCCommon.Services.WebServer.Types.Responses;
using OCPlugin.Services.InfoStore;
using OCPlugin.Services.OCApi;
using OCPlugin.Services.Pdk;
using OCPlugin.Types;
using Pelco.Phoenix.Common.Dialogs;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows;

namespace OCPlugin.ViewModels {
	abstract class BaseViewModel : BindableBase, INavigationAware {
		/// <summary>
		/// Static, so every view model reads and writes the same selection, but PropertyChanged
		/// fires only on the instance whose setter was used.
		/// </summary>
		private static RegionResp _selectedRegion = null;
		private bool _isUpdating = false;

		/// <summary>
		/// Lets other instances learn of a selection change made elsewhere, since they get no
		/// PropertyChanged of their own.
		/// </summary>
		protected static event EventHandler OnSelectedRegionChanged;

		protected IInfoStoreSvc InfoStore => ContainerLocator.Container.Resolve<IInfoStoreSvc>();

		protected IPdkSvc Pdk => ContainerLocator.Container.Resolve<IPdkSvc>();

		protected IOCApiSvc OCApi => ContainerLocator.Container.Resolve<IOCApiSvc>();

		protected IRegionManager RegionMgr => ContainerLocator.Container.Resolve<IRegionManager>();

		protected IEventAggregator Aggregator => ContainerLocator.Container.Resolve<IEventAggregator>();

		public BaseViewModel() {

		}

		public RegionResp SelectedRegion {
			get => _selectedRegion;
			set {
				// SetProperty calls SelectedRegionChanged only when the new value differs from the
				// stored one, so setting the same region again raises nothing.
				SetProperty(ref _selectedRegion, value, SelectedRegionChanged);
			}
		}

		public bool IsUpdating {
			get => _isUpdating;
			set { SetProperty(ref _isUpdating, value); }
		}

		protected virtual void RaiseCanExecuteChanged() { }

		public virtual void OnNavigatedTo(NavigationContext navigationContext) { }

		/// <summary>
		/// Returning true makes Prism reuse an existing instance on navigation instead of creating
		/// a new one.
		/// </summary>
		public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

		public virtual void OnNavigatedFrom(NavigationContext navigationContext) { }

		private void SelectedRegionChanged() {
			OnSelectedRegionChanged?.Invoke(this, EventArgs.Empty);
		}

		protected bool ShowDialog(string title, string text) {
			ConfirmationDialog confirmationDialog = new ConfirmationDialog(new ConfirmationDialogViewModel(title, text, new DialogButtonModel[] {
						new DialogButtonModel("Cancel", null, null, false, true),
						new DialogButtonModel("OK", null, null, true, false)
					}));
			// Returns true only when the dialog result is true; any other result, including null,
			// yields false.
			return confirmationDialog.ShowDialog() == true;
		}

		protected void ShowConfirmDialog(string title, string text) {
			ConfirmationDialog confirmationDialog = new ConfirmationDialog(new ConfirmationDialogViewModel(title, text, new DialogButtonModel[] {
						new DialogButtonModel("OK", null, null, true, false)
					}));
			confirmationDialog.ShowDialog();
		}
	}
}
