/*
 * An immutable payload for the login event: one flag, set only by the constructor.
 */
namespace OCApplication.Events.Types
{
	internal class LoginEventArgs
	{
		public bool IsLoggedIn { get; }

		public LoginEventArgs(bool isLoggedIn) => IsLoggedIn = isLoggedIn;
	}
}
