using Prism.Events;

namespace OCPlugin.Events
{
    /// <summary>
    /// Published once a login to the service was tried: the views reload what they show.
    /// </summary>
    internal class AuthChanged : PubSubEvent
    {
    }
}
