// Stand-in for Telerik UI for WPF's RadTimeBar: lays its content over the period PeriodStart..PeriodEnd; the user
// drags across it to select a time range (Selection, shown as a shaded band); each change raises SelectionChanged.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls
{
    public class RadTimeBar : Grid
    {
        public static readonly DependencyProperty PeriodStartProperty = Register(nameof(PeriodStart), typeof(DateTime), false);
        public static readonly DependencyProperty PeriodEndProperty = Register(nameof(PeriodEnd), typeof(DateTime), false);
        public static readonly DependencyProperty SelectionProperty = Register(nameof(Selection), typeof(SelectionRange<DateTime>), true);

        private readonly Rectangle _band = new Rectangle {HorizontalAlignment = HorizontalAlignment.Left, IsHitTestVisible = false, Opacity = 0.3};
        private double _dragFrom;

        public RadTimeBar()
        {
            Background = Brushes.Transparent;
            SetZIndex(_band, 1);
            Children.Add(_band);
            SizeChanged += (s, e) => ShowBand();
        }

        public event EventHandler SelectionChanged;

        public DateTime PeriodStart
        {
            get => (DateTime) GetValue(PeriodStartProperty);
            set => SetValue(PeriodStartProperty, value);
        }

        public DateTime PeriodEnd
        {
            get => (DateTime) GetValue(PeriodEndProperty);
            set => SetValue(PeriodEndProperty, value);
        }

        public SelectionRange<DateTime> Selection
        {
            get => (SelectionRange<DateTime>) GetValue(SelectionProperty);
            set => SetValue(SelectionProperty, value);
        }

        private static DependencyProperty Register(string name, Type type, bool isSelection) =>
            DependencyProperty.Register(name, type, typeof(RadTimeBar), new FrameworkPropertyMetadata(Activator.CreateInstance(type),
                isSelection ? FrameworkPropertyMetadataOptions.BindsTwoWayByDefault : FrameworkPropertyMetadataOptions.None, (d, e) => ((RadTimeBar) d).OnChanged(isSelection)));

        private void OnChanged(bool isSelection)
        {
            ShowBand();
            // raised once the binding has carried the new selection to its source
            if (isSelection) Dispatcher.BeginInvoke((Action) (() => SelectionChanged?.Invoke(this, EventArgs.Empty)));
        }

        private double Span => Math.Max(1, (PeriodEnd - PeriodStart).Ticks);

        private double ToX(DateTime time) => Math.Max(0, Math.Min(ActualWidth, ActualWidth * (time - PeriodStart).Ticks / Span));

        private DateTime ToTime(double x) => PeriodStart.AddTicks((long) (Span * Math.Max(0, Math.Min(1, x / Math.Max(1, ActualWidth)))));

        private void ShowBand()
        {
            _band.Fill = new SolidColorBrush(FluentPalette.Palette.AccentColor);
            _band.Margin = new Thickness(ToX(Selection.Start), 0, 0, 0);
            _band.Width = Math.Max(0, ToX(Selection.End) - ToX(Selection.Start));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _dragFrom = e.GetPosition(this).X;
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsMouseCaptured) return;
            ReleaseMouseCapture();
            var to = e.GetPosition(this).X;
            Selection = new SelectionRange<DateTime>(ToTime(Math.Min(_dragFrom, to)), ToTime(Math.Max(_dragFrom, to)));
        }
    }
}
