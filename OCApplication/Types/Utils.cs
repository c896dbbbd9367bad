/*
 * Provides a depth-first search of the WPF visual tree for the first descendant of a given type,
 * and a wrapper that returns the executing assembly.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace OCApplication.Types
{
    internal static class Utils
    {
        public static T GetChildOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // The child itself is checked before its own children, so the first match in
                // depth-first order wins.
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        public static Assembly GetExecutingAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }
    }
}
