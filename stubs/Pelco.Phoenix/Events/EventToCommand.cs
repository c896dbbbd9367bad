// Stand-in for Phoenix's event-to-command binding: when the element's event named by Event is raised, Command runs
// with the event's arguments as its parameter.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Pelco.Phoenix.Common.Events
{
    public static class EventToCommand
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(EventToCommand));

        public static readonly DependencyProperty EventProperty =
            DependencyProperty.RegisterAttached("Event", typeof(string), typeof(EventToCommand), new PropertyMetadata(null, OnEventChanged));

        public static ICommand GetCommand(DependencyObject d) => (ICommand) d.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject d, ICommand value) => d.SetValue(CommandProperty, value);

        public static string GetEvent(DependencyObject d) => (string) d.GetValue(EventProperty);

        public static void SetEvent(DependencyObject d, string value) => d.SetValue(EventProperty, value);

        private static void OnEventChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ev = d.GetType().GetEvent((string) e.NewValue);
            var raise = typeof(EventToCommand).GetMethod(nameof(Raise), BindingFlags.NonPublic | BindingFlags.Static);
            ev.AddEventHandler(d, Delegate.CreateDelegate(ev.EventHandlerType, d, raise));
        }

        private static void Raise(DependencyObject d, object sender, EventArgs e)
        {
            var command = GetCommand(d);
            if (command?.CanExecute(e) == true) command.Execute(e);
        }
    }
}
