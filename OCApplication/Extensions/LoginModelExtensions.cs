/*
 * Copies the login model's host, port, username and password into a VideoXpertItem for service
 * calls.
 */
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCApplication.Models;

namespace OCApplication.Extensions
{
	internal static class LoginModelExtensions
	{
		public static VideoXpertItem ToVxItem(this LoginModel model)
		{
			return new VideoXpertItem
			{
				Host = model.Host,
				Port = model.Port,
				Username = model.Username,
				Password = model.Password
			};
		}
	}
}
