/*
 * Builds a login model from a VideoXpert DTO. The password is copied only when includePassword is
 * true and stays null otherwise.
 */
using OCApplication.Models;
using OCCommon.Services.Remoting.Types.Dto;
using System.Security;

namespace OCApplication.Extensions
{
	internal static class VideoXpertDtoExtensions
	{
		public static LoginModel ToLoginModel(this VideoXpertDto dto, bool includePassword = false)
		{
			var model = new LoginModel
			{
				Host = dto.Host,
				Port = (ushort)dto.Port,
				Username = dto.Username
			};
			if (includePassword)
			{
				model.Password = dto.Password;
			}
			return model;
		}
	}
}
