namespace OCService.Services.DataStore.Types
{
	using AutoMapper;
	using Entities;
	using ServiceActionTypes = OCCommon.Services.Remoting.Types.ServiceActionTypes;
	using Dto = OCCommon.Services.Remoting.Types.Dto;

	/// <summary>
	/// AutoMapper counter profile.
	/// </summary>
	internal class CounterProfile : Profile
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="CounterProfile"/>.
		/// </summary>
		public CounterProfile()
		{
			CreateMap<CounterEntity, Dto.CounterDto>();
			// The DTO nests its Camera, but the entity stores only the foreign key, so CameraFk is
			// taken from Camera.Id.
			CreateMap<Dto.CounterDto, CounterEntity>()
				.ForMember(e => e.CameraFk, opt => opt.MapFrom(d => d.Camera.Id));

			CreateMap<ServiceActionTypes.CounterItem, CounterEntity>();
		}

		#endregion
	}
}
