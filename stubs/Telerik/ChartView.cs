// Stand-in for Telerik UI for WPF's ChartView: a cartesian line chart of ItemsSource (CategoryPath: the time,
// ValuePath: the value), drawn in the FluentPalette accent colour, whose trackball follows the mouse, shows the
// closest data point and reports it through TrackBallInfoUpdated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls.ChartView
{
    public class DataPoint
    {
        public object DataItem { get; internal set; }

        public Rect LayoutSlot { get; internal set; }
    }

    public class ChartSeries
    {
        public RadChartViewBase Chart { get; internal set; }
    }

    public class DataPointInfo
    {
        public DataPoint DataPoint { get; internal set; }

        public ChartSeries Series { get; internal set; }
    }

    public class ChartDataContext
    {
        public DataPointInfo ClosestDataPoint { get; internal set; }
    }

    public class TrackBallInfoEventArgs : EventArgs
    {
        public ChartDataContext Context { get; internal set; }
    }

    public class TrackBallInfoControl : ContentControl
    {
    }

    public abstract class RadChartViewBase : Grid
    {
        /// <summary>
        /// This stub returns the whole control's size from its origin; in Telerik it is the plot
        /// area only, without the axes.
        /// </summary>
        public Rect PlotAreaClip => new Rect(RenderSize);

        public event EventHandler<TrackBallInfoEventArgs> TrackBallInfoUpdated;

        protected void OnTrackBallInfoUpdated(TrackBallInfoEventArgs e) => TrackBallInfoUpdated?.Invoke(this, e);
    }

    public class RadCartesianChart : RadChartViewBase
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
            typeof(IEnumerable), typeof(RadCartesianChart), new PropertyMetadata(null, (d, e) => ((RadCartesianChart) d).OnItemsSourceChanged(e)));

        private readonly Polyline _line = new Polyline {StrokeThickness = 2};
        private readonly TrackBallInfoControl _info = new TrackBallInfoControl
            {HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Padding = new Thickness(4), Visibility = Visibility.Collapsed};
        private readonly ChartSeries _series = new ChartSeries();
        private List<(object Item, Point Point, double Value, DateTime Time)> _points = new List<(object, Point, double, DateTime)>();

        public RadCartesianChart()
        {
            _series.Chart = this;
            Background = Brushes.Transparent;
            ClipToBounds = true;
            Children.Add(_line);
            Children.Add(_info);
            SizeChanged += (s, e) => Redraw();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string ValuePath { get; set; }

        public string CategoryPath { get; set; }

        private void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged old) old.CollectionChanged -= OnCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged now) now.CollectionChanged += OnCollectionChanged;
            Redraw();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Redraw();

        private static object Get(object item, string path) => item.GetType().GetProperty(path)?.GetValue(item);

        private void Redraw()
        {
            var items = (ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                .Select(i => (Item: i, Time: Get(i, CategoryPath) as DateTime?, Value: Convert.ToDouble(Get(i, ValuePath))))
                .Where(i => i.Time.HasValue).ToList();
            var start = items.Count > 0 ? items.Min(i => i.Time.Value) : DateTime.MinValue;
            var span = Math.Max(1, (items.Count > 0 ? items.Max(i => i.Time.Value) : start).Ticks - start.Ticks);
            var max = Math.Max(1, items.Count > 0 ? items.Max(i => i.Value) : 0);
            _points = items.Select(i => (i.Item, new Point(ActualWidth * (i.Time.Value - start).Ticks / span, ActualHeight * (1 - i.Value / max)), i.Value, i.Time.Value)).ToList();
            _line.Stroke = new SolidColorBrush(FluentPalette.Palette.AccentColor);
            _line.Points = new PointCollection(_points.Select(p => p.Point));
        }

        /// <summary>
        /// The trackball here is always on and picks the point closest by X alone; in Telerik it
        /// works only when a ChartTrackBallBehavior is added to the chart's Behaviors.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_points.Count == 0) return;
            var x = e.GetPosition(this).X;
            var closest = _points.OrderBy(p => Math.Abs(p.Point.X - x)).First();
            _info.Content = $"{closest.Time:G}: {closest.Value}";
            _info.Background = new SolidColorBrush(FluentPalette.Palette.PrimaryBackgroundColor);
            _info.Foreground = new SolidColorBrush(FluentPalette.Palette.MarkerColor);
            _info.RenderTransform = new TranslateTransform(closest.Point.X, 0);
            _info.Visibility = Visibility.Visible;
            OnTrackBallInfoUpdated(new TrackBallInfoEventArgs
            {
                Context = new ChartDataContext
                {
                    ClosestDataPoint = new DataPointInfo
                    {
                        Series = _series,
                        DataPoint = new DataPoint {DataItem = closest.Item, LayoutSlot = new Rect(closest.Point, new Size())}
                    }
                }
            });
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _info.Visibility = Visibility.Collapsed;
        }
    }
}
