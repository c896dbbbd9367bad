/*
 * Wrapper that merges the high-visibility theme dictionary into its own resources for its content
 * and never takes keyboard focus.
 */
using System.Windows.Controls;
using Pelco.Phoenix.Common.Themes;

namespace OCApplication.Controls
{
    internal class HighVisibilityControl : ContentControl
    {
        public HighVisibilityControl()
        {
            ThemeHelper.AddMergedDictionaries(this.Resources, System.UriKind.Relative, "/Resources/ApplyHighVisibilityTheme.xaml");
            this.Focusable = false;
        }
    }
}
