/*
 * Holds an editable copy of a configuration's thresholds for a dialog; Init fills the list
 * synchronously during construction and returns an already completed task.
 */
using System.Linq;
using System.Threading.Tasks;
using OCApplication.Collections;
using OCApplication.Controls;
using OCApplication.Models;
using OCCommon.Extensions;
using OCCommon.Services.Remoting.Types;
using Prism.Mvvm;
using Pelco.Phoenix.Common.Extensions.CollectionExtensions;

namespace OCApplication.Dialogs.Models
{
    internal class EditThresholdsModel : BindableBase
    {
        private SharedObject _sharedObject;
        public ConfigModel ConfigModel { get; }
        public ThresholdItemCollection Thresholds { get; }

        public EditThresholdsModel(SharedObject sharedObject, ConfigModel configModel)
        {
            _sharedObject = sharedObject;
            this.Thresholds = new ThresholdItemCollection();
            ConfigModel = configModel;
            Init().RunAsync();
        }

        private Task Init()
        {
            // The copy constructor makes each row a new control, so edits here do not touch the
            // configuration's own threshold objects.
            var adjustedThresholds = ConfigModel.Thresholds.Select(t => new ThresholdItemControl(t));
            Thresholds.AddRange(adjustedThresholds);
            return Task.CompletedTask;
        }
    }
}
