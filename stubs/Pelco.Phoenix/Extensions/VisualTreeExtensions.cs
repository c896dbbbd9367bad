// Stand-in for Phoenix's visual tree extensions: the first descendant of a given type.
using System.Windows;
using System.Windows.Media;

namespace Pelco.Phoenix.Common.Extensions
{
    public static class VisualTreeExtensions
    {
        public static T FindChildByType<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? child.FindChildByType<T>();
                if (found != null) return found;
            }

            return null;
        }
    }
}
