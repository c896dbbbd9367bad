namespace OCService.Services.DataStore.Types.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Counter database model.
	/// </summary>
	[Table("counters")]
	public class CounterEntity : IBaseEntity
	{
		#region Public Properties

		/// <summary>
		/// The counter primary key.
		/// </summary>
		[Key]
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid? Id { get; set; }

		/// <summary>
		/// The date the counter was created.
		/// </summary>
		[Column("timestamp")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public DateTime? Timestamp { get; set; }

		/// <summary>
		/// The analytic identification number.
		/// </summary>
		[Column("analytic_id")]
		public string AnalyticId { get; set; }

		/// <summary>
		/// The direction for IN events.
		/// In - Events enter occupancy
		/// Out - Events exit occupancy
		/// </summary>
		[Column("direction")]
		public string Direction { get; set; }

		/// <summary>
		/// The analytic descriptive name.
		/// </summary>
		[Column("name")]
		public string Name { get; set; }

		/// <summary>
		/// The camera foreign key.
		/// </summary>
		[Column("camera_fk")]
		public Guid? CameraFk { get; set; }

		/// <summary>
		/// Parent camera.
		/// </summary>
		[ForeignKey("CameraFk")]
		public CameraEntity Camera { get; set; }

		#endregion
	}
}
