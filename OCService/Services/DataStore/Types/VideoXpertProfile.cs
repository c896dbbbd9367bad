namespace OCService.Services.DataStore.Types
{
	using AutoMapper;
	using Entities;
	using ServiceActionTypes = OCCommon.Services.Remoting.Types.ServiceActionTypes;
	using Dto = OCCommon.Services.Remoting.Types.Dto;

	/// <summary>
	/// AutoMapper VideoXpert server profile.
	/// </summary>
	internal class VideoXpertProfile : Profile
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="VideoXpertProfile"/>.
		/// </summary>
		public VideoXpertProfile()
		{
			CreateMap<VideoXpertEntity, Dto.VideoXpertDto>();
			// Items map to the DTO and also straight to the entity, so both paths must keep
			// matching property names.
			CreateMap<ServiceActionTypes.VideoXpertItem, Dto.VideoXpertDto>();

			CreateMap<Dto.VideoXpertDto, VideoXpertEntity>();
			CreateMap<ServiceActionTypes.VideoXpertItem, VideoXpertEntity>();
		}

		#endregion
	}
}
