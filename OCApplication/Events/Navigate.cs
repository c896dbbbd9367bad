/*
 * Prism pub-sub event with no payload, used to request backward navigation.
 */
using Prism.Events;

namespace OCApplication.Events
{
	internal class NavigateBack : PubSubEvent { }
}
