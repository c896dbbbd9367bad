/*
 * A Prism pub/sub event whose payload tells subscribers whether the user is logged in.
 */
using OCApplication.Events.Types;
using Prism.Events;

namespace OCApplication.Events
{
	internal class LoginEvent : PubSubEvent<LoginEventArgs> { }
}
