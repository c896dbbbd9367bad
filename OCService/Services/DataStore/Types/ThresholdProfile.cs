/*
 * Registers AutoMapper maps for thresholds between the entity, the remoting DTO and the item,
 * matching every member by name.
 */
namespace OCService.Services.DataStore.Types
{
	using AutoMapper;
	using Entities;
	using ServiceActionTypes = OCCommon.Services.Remoting.Types.ServiceActionTypes;
	using Dto = OCCommon.Services.Remoting.Types.Dto;

	/// <summary>
	/// AutoMapper threshold profile.
	/// </summary>
	internal class ThresholdProfile : Profile
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="ThresholdProfile"/>.
		/// </summary>
		public ThresholdProfile()
		{
			CreateMap<ThresholdEntity, Dto.ThresholdDto>();
			CreateMap<ServiceActionTypes.ThresholdItem, Dto.ThresholdDto>();

			// With no ForMember, RegionFk is set only from a same-named source member, not from
			// Region.Id.
			CreateMap<Dto.ThresholdDto, ThresholdEntity>();
			CreateMap<ServiceActionTypes.ThresholdItem, ThresholdEntity>();
		}

		#endregion
	}
}
