// Stand-in for Telerik UI for WPF's RadObservableCollection: an ObservableCollection whose change notifications can
// be suspended; on resume one Reset tells the listeners about everything that changed meanwhile.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Telerik.Windows.Controls
{
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suspended;
        private bool _changed;

        /// <summary>
        /// In this stub AddRange raises one Add per item; Telerik raises a single Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items) Add(item);
        }

        public void SuspendNotifications() => _suspended = true;

        public void ResumeNotifications()
        {
            _suspended = false;
            if (!_changed) return;
            _changed = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suspended) _changed = true;
            else base.OnCollectionChanged(e);
        }
    }
}
