/*
 * Turns a counter DTO into a CounterModel that pairs the counter with camera connection details.
 */
using OCApplication.Events.Types;
using OCApplication.Models;
using OCCommon.Extensions;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using Prism.Events;

namespace OCApplication.Extensions
{
	internal static class CounterDtoExtensions
	{
		public static CounterModel ToModel(this CounterDto dto)
		{
			if (dto == null)
			{
				// A null DTO gives a null model.
				return null;
			}

			var counterItem = new CounterItem(dto.AnalyticId, dto.Name);
			// Camera name is left empty. With no camera, Host and VxDeviceId are null and Port is
			// 0.
			var cameraItem = new CameraItem
			{
				Host = dto.Camera?.Host,
				Port = dto.Camera?.Port ?? 0,
				Name = string.Empty,
				VxDeviceId = dto.Camera?.VxDeviceId
			};

			return new CounterModel(counterItem, cameraItem);
		}
	}
}
