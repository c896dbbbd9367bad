/*
 * Loads the region list when constructed and again after every auth change, and shows it through a
 * collection view sorted by name. After each load it selects the alphabetically first region,
 * which starts the region-driven loading in the other dashboards. The settings command only
 * selects the tab it is given.
 */
using OCCommon;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.WebServer.Types.Responses;
using OCPlugin.Events;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using Pelco.Phoenix.Common.Extensions.CollectionExtensions;

namespace OCPlugin.ViewModels
{
    internal class DashboardViewModel : BaseViewModel
    {
        private Collections.RegionRespCollection _regions;

        public DashboardViewModel()
        {
            SettingsCmd = new DelegateCommand<TabItem>(OnSettings);

            _regions = new Collections.RegionRespCollection();
            Regions = CollectionViewSource.GetDefaultView(_regions);
            // The sort applies only to the view; the underlying collection keeps the server's
            // order.
            Regions.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            Aggregator.GetEvent<AuthChanged>().Subscribe(OnAuthChanged, ThreadOption.UIThread, true);

            TaskExtensions.RunAsync(LoadRegions());
        }

        #region Properties

        public DelegateCommand<TabItem> SettingsCmd { get; }

        public ICollectionView Regions { get; }

        #endregion

        private void OnAuthChanged()
        {
            TaskExtensions.RunAsync(LoadRegions());
        }

        private async Task LoadRegions()
        {
            // The list is cleared at once, so it stays empty when the API has not started. It is
            // cleared again after the await because an overlapping load may have filled it in the
            // meantime.
            _regions.Clear();

            if (OCApi.IsStarted)
            {
                var resp = await OCApi.GetRegions();
                _regions.Clear();
                _regions.AddRange(resp);

                // Ordering by name matches the view's sort, so the selection is the first row
                // shown. It is null when there are no regions.
                SelectedRegion = resp.OrderBy(region => region.Name).FirstOrDefault();
            }
        }

        private void OnSettings(TabItem item)
        {
            item.IsSelected = true;
        }
    }
}
