/*
 * Prism event that publishes WizardEventArgs to the primary-action subscribers.
 */
using OCApplication.Events.Types;
using Prism.Events;

namespace OCApplication.Events
{
	internal class CanPrimaryEvent : PubSubEvent<WizardEventArgs> { }
}
