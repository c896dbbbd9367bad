/*
 * Sizes the columns of the three list views in the configuration page to fill their width,
 * allowing for a vertical scrollbar. The layout runs on every size change and when the view model
 * calls its ResizeView callback, so content changes can trigger it as well.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OCApplication.Types;
using OCApplication.ViewModels;

namespace OCApplication.Views
{
    internal partial class ConfigView
    {

        public ConfigView()
        {
            InitializeComponent();
            (DataContext as ConfigViewModel)!.ResizeView = () => { ConfigViewSizeChanged(null, null); };
            SizeChanged += ConfigViewSizeChanged;
        }

        private void ConfigViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A NaN width means the list has not been laid out, so it is measured with unlimited
            // space first.
            if (double.IsNaN(inListView.ActualWidth))
                inListView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            if (double.IsNaN(outListView.ActualWidth))
                outListView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            if (double.IsNaN(thresholdView.ActualWidth))
                thresholdView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Without a ScrollViewer the template has not been applied yet, so nothing is sized.
            var scrollViewer = inListView.GetChildOfType<ScrollViewer>();
            if(scrollViewer == null)
                return;

            // Example: a 300-wide list with its scrollbar visible gives 300 - 10 - 10 = 280 for
            // the column.
            var width = inListView.ActualWidth - 10;
            width -= scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 10 : 0;
            width = Math.Max(0, width);
            inColumn.Width = width;

            scrollViewer = outListView.GetChildOfType<ScrollViewer>();
            width = outListView.ActualWidth;
            width -= scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 10 : 0;
            width = Math.Max(0, width - 10);
            outColumn.Width = width;

            scrollViewer = thresholdView.GetChildOfType<ScrollViewer>();
            width = thresholdView.ActualWidth;
            width -= scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 10 : 0;
            width = Math.Max(0, width - 10);
            // Example: a 400-wide view with no scrollbar leaves 390, giving thresholdColumn 183
            // and descriptionColumn 207.
            thresholdColumn.Width = Math.Max(0, width/2.0 - 12.0);
            descriptionColumn.Width = Math.Max(0, width/2.0 + 12.0);
        }
        
    }
}
