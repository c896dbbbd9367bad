namespace OCService.Services.DataStore.Types
{
	using AutoMapper;
	using Entities;
	using Dto = OCCommon.Services.Remoting.Types.Dto;

	/// <summary>
	/// AutoMapper counter enrollments profile.
	/// </summary>
	internal class CounterEnrollmentsProfile : Profile
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="CounterEnrollmentsProfile"/>.
		/// </summary>
		public CounterEnrollmentsProfile()
		{
			CreateMap<CounterEnrollmentsEntity, Dto.CounterEnrollmentsDto>();
            // Saving needs the foreign key columns set, so the reverse map copies them from the
            // ids of the nested counter and region DTOs.
            CreateMap<Dto.CounterEnrollmentsDto, CounterEnrollmentsEntity>()
				.ForMember(e => e.CounterFk, opt => opt.MapFrom(d => d.Counter.Id))
                .ForMember(e => e.RegionFk, opt => opt.MapFrom(d => d.Region.Id));
        }

		#endregion
	}
}
