namespace OCService.Services.DataStore.Types
{
	using AutoMapper;
	using Entities;
	using ServiceActionTypes = OCCommon.Services.Remoting.Types.ServiceActionTypes;
	using Dto = OCCommon.Services.Remoting.Types.Dto;

	/// <summary>
	/// AutoMapper camera profile.
	/// </summary>
	internal class CameraProfile : Profile
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="CameraProfile"/>.
		/// </summary>
		public CameraProfile()
		{
			// Each map relies on AutoMapper matching property names, so renaming a property on one
			// side silently stops it being copied.
			CreateMap<CameraEntity, Dto.CameraDto>();
			CreateMap<CameraEntity, ServiceActionTypes.CameraItem>();

			CreateMap<Dto.CameraDto, CameraEntity>();
			CreateMap<ServiceActionTypes.CameraItem, CameraEntity>();
		}

		#endregion
	}
}
