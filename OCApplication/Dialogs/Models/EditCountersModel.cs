/*
 * Builds the camera-and-counter tree for choosing a configuration's In or Out counters. The
 * constructor fixes the direction and starts Init, which fetches camera associations and counters
 * from the service off the calling thread. Init then adds one node per camera with one child per
 * counter, marking counters unavailable when their IDs are already taken and pre-checking those
 * already in the configuration. IsLoaded turns true once the tree is built.
 */
using System.Linq;
using System.Threading.Tasks;
using Pelco.Phoenix.Common.Extensions.CollectionExtensions;
using OCApplication.Collections;
using OCApplication.Dialogs.Types;
using OCApplication.Models;
using OCCommon.Extensions;
using OCCommon.Services.Remoting.Types;
using OCCommon.Services.Remoting.Types.Dto;
using Prism.Mvvm;

namespace OCApplication.Dialogs.Models
{
    internal class EditCountersModel : BindableBase
    {
        // Properties

        private SharedObject _sharedObject;
        public ConfigModel ConfigModel { get; }
        public TreeItemCollection TreeItems { get; }
        public CounterCollection Counters { get; }
        public string Direction { get; }
        public string OppositeDirection { get; }

        public EditCountersModel(SharedObject sharedObject, ConfigModel configModel, bool isIn)
        {
            _sharedObject = sharedObject;
            _isIn = isIn;
            ConfigModel = configModel;
            Direction = isIn ? "In" : "Out";
            OppositeDirection = isIn ? "Out" : "In";
            this.TreeItems = new TreeItemCollection();
            this.Counters = new CounterCollection();
            // Init is not awaited, so TreeItems and IsLoaded fill in after the constructor
            // returns.
            Init().RunAsync();
        }

        bool _isLoaded;
        public bool IsLoaded
        {
            get => _isLoaded;

            private set => SetProperty(ref _isLoaded, value);
        }

        private bool _isIn;

        ushort _availableLines = 0;
        public ushort AvailableLines
        {
            get => _availableLines;
            set => SetProperty(ref _availableLines, value);
        }

        ushort _selectedLines = 0;
        public ushort SelectedLines
        {
            get => _selectedLines;
            set => SetProperty(ref _selectedLines, value);
        }

        private async Task Init()
        {
            TreeItems.Clear();
            var associations = await Task.Run(() => _sharedObject.ServiceActions.GetCameraAssociations());
            // Region.Id must hold a value, or reading Value throws before any tree item is built.
            var availableCounters = await Task.Run(() => _sharedObject.ServiceActions.GetCounters(!_isIn, ConfigModel.Region.Id.Value));
            var selectedCounters = _isIn ? ConfigModel.OutCounters : ConfigModel.InCounters;
            // Taken IDs join the service's counters with the configuration's opposite-direction
            // counters; for isIn true that is GetCounters(false, region) plus OutCounters.
            var selectedIds = availableCounters.Select(c => c.AnalyticId);
            selectedIds = selectedIds.Concat(selectedCounters.Select(c => c.Counter.AnalyticId));
            foreach (var association in associations)
            {
                var treeCamera = new TreeItem(association.Camera.Name, true, null);
                foreach (var counter in association.Counters)
                {
                    // A counter whose AnalyticId appears in that set is marked unavailable, so
                    // checking its camera node leaves it alone; only free counters add to
                    // AvailableLines.
                    var isAvailable = !selectedIds.Any(id => id == counter.AnalyticId);
                    if (isAvailable)
                    {
                        ++AvailableLines;
                    }
                    var treeCounter = new TreeItem(counter.Name, isAvailable, new CounterModel(counter, association.Camera));
                    var configCounters = _isIn ? ConfigModel.InCounters : ConfigModel.OutCounters;
                    // Checked state comes from the same-direction list, for isIn true InCounters;
                    // leaf nodes have no children to cascade to.
                    treeCounter.IsChecked = configCounters.Any(c => c.Counter.AnalyticId == counter.AnalyticId);
                    treeCamera.Children.Add(treeCounter);
                }
                TreeItems.Add(treeCamera);
            }

            // Stays false if either service call throws.
            IsLoaded = true;
        }
    }
}
