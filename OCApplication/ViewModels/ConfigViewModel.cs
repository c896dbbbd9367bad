/*
 * Drives the region configuration screen. It keeps a sorted list of regions and copies the
 * selected region into a ConfigModel. Edits, resets, creation and deletion go to the service
 * through _sharedObject.ServiceActions, mostly on thread-pool tasks. Initialization waits for
 * GetClientObject, then hands _sharedObject to the model and starts an endless loop that copies
 * the current region's occupancy log into the model each second. Most commands stay disabled until
 * Model holds a region and ServiceActions exists, so RaiseCanExecuteChanged must run after either
 * changes.
 */
using Microsoft.Win32;
using NLog;
using OCApplication.Collections;
using OCApplication.Controls;
using OCApplication.Dialogs;
using OCApplication.Dialogs.Models;
using OCApplication.Events;
using OCApplication.Events.Types;
using OCApplication.Models;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.Remoting.Types;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using Pelco.Phoenix.Common.Extensions.CollectionExtensions;
using Prism.Commands;
using Prism.Regions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace OCApplication.ViewModels
{
    internal class ConfigViewModel : BaseViewModel
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        #region Props
        /// <summary>
        /// Backing list for the Regions view; changing its contents updates the sorted view bound
        /// to it.
        /// </summary>
        private RegionCollection _regions;
        private RegionDto _selectedRegion;
        #endregion

        #region PublicProps
        public DelegateCommand SwitchVxCmd { get; }
        public DelegateCommand UnderCapacityImageCmd { get; }
        public DelegateCommand OverCapacityImageCmd { get; }
        public DelegateCommand ResetOccupancyCmd { get; }
        public DelegateCommand ResetTotalsCmd { get; }
        public DelegateCommand OpenWebPageCmd { get; }
        public DelegateCommand EditThresholdsCmd { get; }
        public DelegateCommand EditOutCountersCmd { get; }
        public DelegateCommand EditInCountersCmd { get; }
        public DelegateCommand CancelRegionCmd { get; }
        public DelegateCommand SaveRegionCmd { get; }
        public DelegateCommand CreateRegionCmd { get; }
        public DelegateCommand DeleteRegionCmd { get; }
        public DelegateCommand RegionChangedCmd { get; }


        public ICollectionView Regions { get; }
        public ICollectionView InCounters { get; }
        public ICollectionView OutCounters { get; }
        public ICollectionView Thresholds { get; }


        public ConfigModel Model { get; }

        public RegionDto SelectedRegion { get { return _selectedRegion; } set { SetProperty(ref _selectedRegion, value); } }

        /// <summary>
        /// Called after thresholds are edited and after a region is selected, so it must be
        /// assigned before OnEditThresholds or OnRegionChanged runs.
        /// </summary>
        public Action ResizeView { get; set; }
        #endregion

        public ConfigViewModel()
        {
            _regions = new RegionCollection();
            Model = new ConfigModel();

            // Switching needs only the service connection; every other guarded command also needs
            // a region loaded into Model.
            SwitchVxCmd = new DelegateCommand(OnSwitchVx, () => _sharedObject?.ServiceActions != null);
            UnderCapacityImageCmd = new DelegateCommand(OnUnderCapacityImage, RegionAndSharedObjectExists);
            OverCapacityImageCmd = new DelegateCommand(OnOverCapacityImage, RegionAndSharedObjectExists);
            ResetOccupancyCmd = new DelegateCommand(OnResetOccupancy, RegionAndSharedObjectExists);
            ResetTotalsCmd = new DelegateCommand(OnResetTotals, RegionAndSharedObjectExists);
            OpenWebPageCmd = new DelegateCommand(OnOpenWebPage, RegionAndSharedObjectExists);
            EditThresholdsCmd = new DelegateCommand(OnEditThresholds, RegionAndSharedObjectExists);
            EditOutCountersCmd = new DelegateCommand(OnEditOutCounters, RegionAndSharedObjectExists);
            EditInCountersCmd = new DelegateCommand(OnEditInCounters, RegionAndSharedObjectExists);
            CancelRegionCmd = new DelegateCommand(OnCancelRegion, RegionAndSharedObjectExists);
            SaveRegionCmd = new DelegateCommand(OnSaveRegion, RegionAndSharedObjectExists);
            RegionChangedCmd = new DelegateCommand(OnRegionChanged); //Not defined in XAML so need to be able to execute all the time
            // Always enabled; OnCreateRegion itself returns early while _sharedObject is null.
            CreateRegionCmd = new DelegateCommand(OnCreateRegion);
            DeleteRegionCmd = new DelegateCommand(OnDeleteRegion, RegionAndSharedObjectExists);

            // Wraps each collection in its default view so the UI sees it sorted; Regions sorts by
            // Name ascending.
            Regions = CollectionViewSource.GetDefaultView(_regions);
            Regions.SortDescriptions.Add(new SortDescription(nameof(RegionDto.Name), ListSortDirection.Ascending));

            InCounters = CollectionViewSource.GetDefaultView(Model.InCounters);
            // Sorts by the nested Counter.Name property path of each item, not by a property on
            // the item itself.
            InCounters.SortDescriptions.Add(new SortDescription("Counter." + nameof(CounterDto.Name), ListSortDirection.Ascending));

            OutCounters = CollectionViewSource.GetDefaultView(Model.OutCounters);
            OutCounters.SortDescriptions.Add(new SortDescription("Counter." + nameof(CounterDto.Name), ListSortDirection.Ascending));

            Thresholds = CollectionViewSource.GetDefaultView(Model.Thresholds);
            Thresholds.SortDescriptions.Add(new SortDescription(nameof(ThresholdItemControl.ThresholdName), ListSortDirection.Ascending));

            // A constructor cannot await, so the task goes to RunAsync and the constructor returns
            // before the client object is ready.
            Init().RunAsync();
        }
        /// <summary>
        /// Order matters: _sharedObject is read only after GetClientObject completes, and the log
        /// loop starts only once the model has it.
        /// </summary>
        private async Task Init()
        {
            await GetClientObject();
            Model.SharedObject = _sharedObject;

            TaskExtensions.RunAsync(UpdateLogTask);
        }

        /// <summary>
        /// Replaces the region list with the service's current set; does nothing while the client
        /// object is missing.
        /// </summary>
        private async Task GetRegions()
        {
            if (_sharedObject == null)
                return;

            // The service call runs on the thread pool; the clear and add after the await resume
            // on the caller's context, so the bound list is changed there.
            var regions = await Task.Run(() => _sharedObject.ServiceActions.GetRegions());

            _regions.Clear();
            _regions.AddRange(regions);
        }

        /// <summary>
        /// Expects a WizardEventArgs parameter whose Data is a VideoXpertItem. The wait of up to
        /// ten seconds for _sharedObject starts only when that parameter is present, and the item
        /// is then saved through the service. Regions reload in every case, even when the parameter
        /// is missing or the wait times out.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            if (navigationContext.Parameters.TryGetValue(nameof(WizardEventArgs), out WizardEventArgs wea) && wea.Data is VideoXpertItem vxItem
                && await TaskExtensions.WaitForTruth(() =>
                {
                    if (_sharedObject != null)
                        return true;
                    return false;
                }, TimeSpan.FromSeconds(10)))
            {
                await Task.Run(() => _sharedObject.ServiceActions.AddUpdateVideoXpert(vxItem));
            }
            else
            {
                Log.Error("Something cause the ConfigViewModel not to recieve nav params from login");
            }

            await GetRegions();
        }

        /// <summary>
        /// Re-evaluates every command's CanExecute; OnRegionChanged calls it after loading a region
        /// so the region commands enable.
        /// </summary>
        protected override void RaiseCanExecuteChanged()
        {
            base.RaiseCanExecuteChanged();
            SwitchVxCmd.RaiseCanExecuteChanged();
            UnderCapacityImageCmd.RaiseCanExecuteChanged();
            OverCapacityImageCmd.RaiseCanExecuteChanged();
            ResetOccupancyCmd.RaiseCanExecuteChanged();
            ResetTotalsCmd.RaiseCanExecuteChanged();
            OpenWebPageCmd.RaiseCanExecuteChanged();
            EditThresholdsCmd.RaiseCanExecuteChanged();
            EditOutCountersCmd.RaiseCanExecuteChanged();
            EditInCountersCmd.RaiseCanExecuteChanged();
            CancelRegionCmd.RaiseCanExecuteChanged();
            SaveRegionCmd.RaiseCanExecuteChanged();
            RegionChangedCmd.RaiseCanExecuteChanged();
            CreateRegionCmd.RaiseCanExecuteChanged();
            DeleteRegionCmd.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// CanExecute for the region commands: true only when Model has a Region and the service
        /// actions are available.
        /// </summary>
        private bool RegionAndSharedObjectExists()
        {
            if (Model?.Region != null)
                return _sharedObject?.ServiceActions != null;
            return false;
        }

        /// <summary>
        /// Stores the chosen .jpg or .png path in the model; cancelling leaves the current path.
        /// OnUnderCapacityImage does the same for the other image.
        /// </summary>
        private void OnOverCapacityImage()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "image files|*.jpg;*.png";

            if (dlg.ShowDialog() == true)
                Model.OverCapacityImage = dlg.FileName;
        }
        private void OnUnderCapacityImage()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "image files|*.jpg;*.png";

            if (dlg.ShowDialog() == true)
                Model.UnderCapacityImage = dlg.FileName;
        }

        /// <summary>
        /// Writes a log entry with occupancy zeroed and the current in and out totals kept; totals
        /// of 50 in and 45 out give (0, 50, 45, true). A null reply is only logged.
        /// </summary>
        private async void OnResetOccupancy()
        {
            var item = await Task.Run(() => _sharedObject.ServiceActions.AddUpdateOccupancyLog(Model.Region.Id.Value, new OccupancyLogItem(0, Model.TotalInCount, Model.TotalOutCount, true)));
            if (item == null)
                Log.Error("Unable to add the OnResetOccupancy log");
        }


        /// <summary>
        /// The reverse of OnResetOccupancy: the current occupancy is kept and both totals are
        /// zeroed, so occupancy 5 gives (5, 0, 0, true).
        /// </summary>
        private async void OnResetTotals()
        {
            var item = await Task.Run(() => _sharedObject.ServiceActions.AddUpdateOccupancyLog(Model.Region.Id.Value, new OccupancyLogItem(Model.OccupancyCount, 0, 0, true)));
            if (item == null)
                Log.Error("Unable to add the OnResetTotals log");
        }
        private async void OnOpenWebPage()
        {
            var port = await Task.Run(() => _sharedObject.ServiceActions.GetWebAppPort());

            var url = $"http://localhost:{port}/web/region/?region_id={Model.Region.Id}";
            System.Diagnostics.Process.Start(url);
        }


        /// <summary>
        /// On OK the model's thresholds are replaced with only the entries the dialog marks valid,
        /// and then the view is resized.
        /// </summary>
        private void OnEditThresholds()
        {
            var dlg = new EditThresholdsDialog(new EditThresholdsModel(_sharedObject, Model));

            var result = dlg.ShowDialog();
            if (result == true)
            {
                Model.Thresholds.Clear();
                var valid = dlg.Model.Thresholds.Where(t => t.IsValid);
                Model.Thresholds.AddRange(valid);
                ResizeView();
            }
        }
        /// <summary>
        /// On OK the model's in-counters are replaced with the dialog's list; the true flag selects
        /// in-counters, and OnEditOutCounters passes false.
        /// </summary>
        private void OnEditInCounters()
        {
            var dlg = new EditCountersDialog(new EditCountersModel(_sharedObject, Model, true));

            var result = dlg.ShowDialog();
            if (result == true)
            {
                Model.InCounters.Clear();
                Model.InCounters.AddRange(dlg.Model.Counters);
            }
        }
        private void OnEditOutCounters()
        {
            var dlg = new EditCountersDialog(new EditCountersModel(_sharedObject, Model, false));

            var result = dlg.ShowDialog();
            if (result == true)
            {
                Model.OutCounters.Clear();
                Model.OutCounters.AddRange(dlg.Model.Counters);
            }
        }

        /// <summary>
        /// Reverts the model's region edits and reloads its data; the refresh task goes to RunAsync
        /// and is not awaited.
        /// </summary>
        private void OnCancelRegion()
        {
            Model.RestoreRegion();
            Model.Refresh().RunAsync();
        }
        /// <summary>
        /// If the save fails, the user sees a dialog and the method returns before the list is
        /// re-sorted or CanPrimaryEvent is published. After a successful save, refreshing Regions
        /// moves a renamed region to its sorted place.
        /// </summary>
        private async void OnSaveRegion()
        {
            try
            {
                await Model.Save();
            }
            catch (Exception)
            {
                ShowDialog("Failure", "Unable to save the region, please try again.");
                return;
            }
            Regions.Refresh();

            Aggregator.GetEvent<CanPrimaryEvent>().Publish(new WizardEventArgs(true, null));
        }
        /// <summary>
        /// Asks the service for a region named New Region with a maximum occupancy of 20, then adds
        /// and selects it. It then writes a starting log with every count at zero; either failure
        /// is only logged.
        /// </summary>
        private async void OnCreateRegion()
        {
            if (_sharedObject == null)
                return;

            var item = new RegionItem
            {
                Name = "New Region",
                MaxOccupancy = 20,
            };
            RegionDto newRegion = await Task.Run(() => _sharedObject.ServiceActions.AddUpdateRegion(item));
            if (newRegion != null)
            {
                _regions.Add(newRegion);
                SelectedRegion = newRegion;

                var log = await Task.Run(() => _sharedObject.ServiceActions.AddUpdateOccupancyLog(newRegion.Id.Value, new OccupancyLogItem(0, 0, 0, true)));
                if (log == null)
                    Log.Error("Unable to add the default log when creating a region");
            }
            else
            {
                Log.Error("Failed to add a new region to the db");
            }
        }
        /// <summary>
        /// Deletes the region held in Model.RawRegion and removes it from the list only when the
        /// service reports success; nothing happens when no region is loaded.
        /// </summary>
        private async void OnDeleteRegion()
        {
            var region = Model.RawRegion;
            if (region == null)
                return;

            var result = await Task.Run(() => _sharedObject.ServiceActions.DeleteRegion(region.Id.Value));
            if (result)
            {
                //Remove from our list
                _regions.Remove(region);
            }
            else
            {
                Log.Error("Failed to delete the region from the db");
            }
        }

        /// <summary>
        /// Loads the selected region into the model and waits for its data, then resizes the view
        /// and re-evaluates the commands so the region ones enable.
        /// </summary>
        private async void OnRegionChanged()
        {
            Model.Region = SelectedRegion;
            await Model.Refresh();
            ResizeView();

            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Publishes logged-out and not-ready, then re-checks the last working VideoXpert item on
        /// the thread pool. Only a successful login publishes both back as true; a failure leaves
        /// them false.
        /// </summary>
        private async void OnSwitchVx()
        {
            var vxItem = _sharedObject.ServiceActions.LastWorkingVxItem;

            Aggregator.GetEvent<LoginEvent>().Publish(new LoginEventArgs(false));
            Aggregator.GetEvent<CanPrimaryEvent>().Publish(new WizardEventArgs(false));

            var result = await Task.Run(() => _sharedObject.ServiceActions.CanLogin(vxItem));
            if (result)
            {
                Aggregator.GetEvent<LoginEvent>().Publish(new LoginEventArgs(true));
                Aggregator.GetEvent<CanPrimaryEvent>().Publish(new WizardEventArgs(true));
            }
        }

        /// <summary>
        /// Runs for the life of the view model. It waits in 100 ms steps until a region is loaded,
        /// then retries each second until the service returns that region's occupancy log. It
        /// copies occupancy and totals into the model and pauses a second before starting over, so
        /// a newly selected region is picked up on the next pass.
        /// </summary>
        private async Task UpdateLogTask()
        {
            while (true)
            {
                while (Model?.Region == null)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100));
                }

                OccupancyLogDto li = null;
                while (li == null)
                {
                    li = _sharedObject.ServiceActions.GetOccupancyLog(Model.Region.Id.Value);
                    if (li == null)
                        await Task.Delay(TimeSpan.FromSeconds(1));
                }

                Model.OccupancyCount = li.Occupancy;
                Model.TotalInCount = li.TotalIn;
                Model.TotalOutCount = li.TotalOut;

                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }
    }
}
