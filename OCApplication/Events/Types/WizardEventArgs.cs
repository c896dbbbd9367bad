/*
 * Event payload holding a yes/no flag and an optional object.
 */
namespace OCApplication.Events.Types
{
	internal class WizardEventArgs
	{
		public bool Can { get; }
		public object Data { get; }

		public WizardEventArgs(bool can, object data = null)
		{
			Can = can;
			Data = data;
		}
	}
}
