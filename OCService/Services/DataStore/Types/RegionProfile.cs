/*
 * Registers AutoMapper maps for regions: items become DTOs, DTOs become entities, and entities
 * become DTOs or web responses.
 */
namespace OCService.Services.DataStore.Types
{
	using AutoMapper;
	using Entities;
	using ServiceActionTypes = OCCommon.Services.Remoting.Types.ServiceActionTypes;
	using Responses = OCCommon.Services.WebServer.Types.Responses;
	using Dto = OCCommon.Services.Remoting.Types.Dto;

	/// <summary>
	/// AutoMapper region profile.
	/// </summary>
	internal class RegionProfile : Profile
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="RegionProfile"/>.
		/// </summary>
		public RegionProfile()
		{
			CreateMap<RegionEntity, Dto.RegionDto>();
			// Items have no direct map to RegionEntity, so they reach the database by way of a
			// RegionDto.
			CreateMap<ServiceActionTypes.RegionItem, Dto.RegionDto>();

			CreateMap<Dto.RegionDto, RegionEntity>();
			CreateMap<RegionEntity, Responses.RegionResp>();
		}

		#endregion
	}
}
