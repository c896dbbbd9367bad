/*
 * Observable list of counter models; adds no members to ObservableCollection.
 */
using System.Collections.ObjectModel;
using OCApplication.Models;

namespace OCApplication.Collections
{
    class CounterCollection : ObservableCollection<CounterModel>
    {
    }
}
