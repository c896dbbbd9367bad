/*
 * Same wrapper as the high-visibility one, but it merges the regular theme dictionary into its
 * resources.
 */
using System.Windows.Controls;
using Pelco.Phoenix.Common.Themes;

namespace OCApplication.Controls
{
    internal class RegularControl : ContentControl
    {
        public RegularControl()
        {
            ThemeHelper.AddMergedDictionaries(this.Resources, System.UriKind.Relative, "/Resources/ApplyRegularTheme.xaml");
            this.Focusable = false;
        }
    }
}
