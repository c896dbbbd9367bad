/*
 * Builds a threshold DTO from an editor control, lower-casing Direction so that "Over" becomes
 * "over", which matches the check made by ToItem.
 */
using OCApplication.Controls;
using OCCommon.Extensions;
using OCCommon.Services.Remoting.Types.Dto;

namespace OCApplication.Extensions
{
	internal static class ThresholdItemExtensions
	{
		public static ThresholdDto ToDto(this ThresholdItemControl thresholdItem)
		{
			return new ThresholdDto()
			{
				Direction = thresholdItem.Direction.ToLowerInvariant(),
				Name = thresholdItem.ThresholdName,
				Threshold = thresholdItem.Threshold
			};
		}
	}
}
