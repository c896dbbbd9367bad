namespace OCService.Services.DataStore.Types.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Camera database model.
	/// </summary>
	[Table("cameras")]
	public class CameraEntity : IBaseEntity
	{
		#region Public Properties

		/// <summary>
		/// The camera primary key.
		/// </summary>
		[Key]
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid? Id { get; set; }

		/// <summary>
		/// The date the camera was created.
		/// </summary>
		[Column("timestamp")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public DateTime? Timestamp { get; set; }

		/// <summary>
		/// The host address.
		/// </summary>
		[Column("host")]
		public string Host { get; set; }

		/// <summary>
		/// The ONVIF port.
		/// </summary>
		[Column("port")]
		public int Port { get; set; }

		/// <summary>
		/// The VideoXpert device identification number.
		/// </summary>
		[Column("vx_device_id")]
		public string VxDeviceId { get; set; }

		#endregion
	}
}
