/*
 * Builds a threshold editor control from a DTO. Only a direction of exactly lowercase "over" sets
 * IsOver, and any other value leaves it false.
 */
using OCApplication.Controls;
using OCCommon.Extensions;
using OCCommon.Services.Remoting.Types.Dto;

namespace OCApplication.Extensions
{
	internal static class ThresholdDtoExtensions
	{
		public static ThresholdItemControl ToItem(this ThresholdDto thresholdDto)
		{
			return new ThresholdItemControl()
			{
				IsOver = thresholdDto.Direction == "over",
				ThresholdName = thresholdDto.Name,
				Threshold = thresholdDto.Threshold
			};
		}
	}
}
