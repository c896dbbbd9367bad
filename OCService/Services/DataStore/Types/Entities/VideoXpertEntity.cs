namespace OCService.Services.DataStore.Types.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// VideoXpert server database model.
	/// </summary>
	[Table("videoxpert")]
	public class VideoXpertEntity : IBaseEntity
	{
		#region Public Properties

		/// <summary>
		/// The video xpert primary key.
		/// </summary>
		[Key]
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid? Id { get; set; }

		/// <summary>
		/// The date the video xpert was created.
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
		/// The host port.
		/// </summary>
		[Column("port")]
		public int Port { get; set; }

		/// <summary>
		/// API username.
		/// </summary>
		[Column("username")]
		public string Username { get; set; }

		/// <summary>
		/// API password.
		/// </summary>
		[Attributes.Encrypt]
		[Column("password")]
		public string Password { get; set; }

        #endregion
    }
}
