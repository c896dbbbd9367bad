using System;
using System.Collections.Generic;

namespace OCCommon.Extensions
{
    public static class EventExtensions
    {
        public static void InvokeOrRemove(ref EventHandler @event)
        {
            if (@event == null)
                return;

            // Works on a snapshot of the listeners, so removing one during the loop does not
            // disturb the iteration.
            Delegate[] listeners = @event.GetInvocationList();
            foreach (Delegate listener in listeners)
            {
                EventHandler ev = null;
                try
                {
                    ev = (EventHandler) listener;
                    // Each listener is called on its own, so one that throws is dropped from the
                    // caller's event and the rest still run.
                    ev(null, EventArgs.Empty);
                }
                catch
                {
                    //we cast listener as an eventHandler
                    //we pass the evenhandler as an arg to remove vs the generic delegate
                    @event = (EventHandler) Delegate.Remove(@event, ev);
                }
            }
        }
    }
}
