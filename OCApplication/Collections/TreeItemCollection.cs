/*
 * Observable list of tree items with no members beyond ObservableCollection.
 */
using System.Collections.ObjectModel;
using OCApplication.Dialogs.Types;

namespace OCApplication.Collections
{
    internal class TreeItemCollection : ObservableCollection<TreeItem>
    {
    }
}
