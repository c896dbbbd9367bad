/*
 * Registers AutoMapper maps that move occupancy log data between the entity, the remoting DTO and
 * item, and the web response, matching unconfigured members by name.
 */
namespace OCService.Services.DataStore.Types
{
	using AutoMapper;
	using Entities;
	using ServiceActionTypes = OCCommon.Services.Remoting.Types.ServiceActionTypes;
	using Dto = OCCommon.Services.Remoting.Types.Dto;
	using Response = OCCommon.Services.WebServer.Types.Responses;

	/// <summary>
	/// AutoMapper CounterManager occupancy log profile.
	/// </summary>
	internal class OccupancyLogProfile : Profile
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="OccupancyLogProfile"/>.
		/// </summary>
		public OccupancyLogProfile()
		{
			CreateMap<OccupancyLogEntity, Dto.OccupancyLogDto>();
			CreateMap<ServiceActionTypes.OccupancyLogItem, OccupancyLogEntity>();

			// The DTO holds its region as a nested object, so the foreign key is read from
			// Region.Id.
			CreateMap<Dto.OccupancyLogDto, OccupancyLogEntity>()
				.ForMember(e => e.RegionFk, opt => opt.MapFrom(d => d.Region.Id));

			// MaxOccupancy belongs to the region, so the log's Region must be loaded with it; the
			// context turns lazy loading off.
			CreateMap<OccupancyLogEntity, Response.OccupancyLogResp>()
				.ForMember(olr => olr.MaxOccupancy, opt => opt.MapFrom(ole => ole.Region.MaxOccupancy));

			CreateMap<Dto.OccupancyLogDto, Response.OccupancyLogResp>()
				.ForMember(olr => olr.MaxOccupancy, opt => opt.MapFrom(old => old.Region.MaxOccupancy));
		}

		#endregion
	}
}
