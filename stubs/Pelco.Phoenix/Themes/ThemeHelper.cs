// Stand-in for Phoenix's ThemeHelper: merges the library's global theme dictionary, or dictionaries named by URI,
// into a resource dictionary.
using System;
using System.Windows;

namespace Pelco.Phoenix.Common.Themes
{
    public static class ThemeHelper
    {
        public static void ImportGlobalResourceDictionaries(ResourceDictionary resources) =>
            AddMergedDictionaries(resources, UriKind.Relative, "/Pelco.Phoenix.Common;component/Themes/Global.xaml");

        public static void AddMergedDictionaries(ResourceDictionary resources, UriKind uriKind, params string[] sources)
        {
            foreach (var source in sources)
                resources.MergedDictionaries.Add(new ResourceDictionary {Source = new Uri(source, uriKind)});
        }
    }
}
