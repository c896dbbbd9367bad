/*
 * Node of a checkable tree carrying a name, an availability flag and an arbitrary payload;
 * DescendantsAndSelf walks it lazily in pre-order, parent before children.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace OCApplication.Dialogs.Types
{
    internal class TreeItem : BindableBase
    {
        private bool _isChecked;

        public string Name { get; }
        public bool IsAvailable { get; }
        public object Data { get; }
        public List<TreeItem> Children { get; }


        public TreeItem(string name, bool isAvailable, object data)
        {
            Name = name;
            IsAvailable = isAvailable;
            Data = data;
            Children = new List<TreeItem>();
        }

        public bool IsChecked
        {
            get => _isChecked;

            set => SetProperty(ref _isChecked, value, () => HandleChildren());
        }

        public IEnumerable<TreeItem> DescendantsAndSelf()
        {
            yield return this;
            foreach (var child in Children.SelectMany(t => t.DescendantsAndSelf()))
            {
                yield return child;
            }
        }

        void HandleChildren()
        {
            // Checking or unchecking cascades down recursively, since each child's setter runs its
            // own HandleChildren; unavailable children and their subtrees keep their state.
            foreach (var child in Children.Where(t => t.IsAvailable))
            {
                child.IsChecked = IsChecked;
            }
        }
    }
}
