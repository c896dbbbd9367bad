/*
 * Observable list holding threshold item controls; it adds nothing to ObservableCollection.
 */
using System.Collections.ObjectModel;
using OCApplication.Dialogs.Types;
using OCApplication.Controls;

namespace OCApplication.Collections
{
    internal class ThresholdItemCollection : ObservableCollection<ThresholdItemControl>
    {

    }
}
