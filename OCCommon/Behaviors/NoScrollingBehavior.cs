using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using ItemsControl = System.Windows.Controls.ItemsControl;

namespace OCCommon.Behaviors
{
    public class NoScrollingBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            // Unhook before base.OnDetaching, while AssociatedObject still refers to the element.
            AssociatedObject.PreviewMouseWheel -= PreviewMouseWheel;
            base.OnDetaching();
        }

        private void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled stops the inner control from scrolling by itself;
            // the copy raised below passes the wheel on to the parent instead.
            e.Handled = true;
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent, 
                Source = sender
            };

            // Hack. If control is hierarchial then passed the mouse wheel events to the parent
            // ex. ListView within a Expander which is within a ScrollViewer should allow the ScrollViewer to 
            // scroll rather than er.Handlered being true
            (((Control)sender).Parent as UIElement)?.RaiseEvent(eventArg);
        }
    }
}
