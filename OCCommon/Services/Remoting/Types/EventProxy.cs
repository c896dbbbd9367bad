/*
 * Relays an event across remoting. EventProxy_TestEvent has the EventHandler shape, so it can be
 * subscribed to another event, and it re-raises each call to TestEvent subscribers.
 */
using System;

namespace OCCommon.Services.Remoting.Types
{
    public class EventProxy : MarshalByRefObject
    {
        public event EventHandler TestEvent;

        public EventProxy() {}

        public void EventProxy_TestEvent(object sender, EventArgs e)
        {
            TestEvent?.Invoke(sender, e);
        }

        //  Infinite lifetime
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
