namespace OCService.Services.DataStore.Types.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Counter enrollments database model.
	/// </summary>
	[Table("counter_enrollments")]
	public class CounterEnrollmentsEntity : IBaseEntity
	{
		#region Public Properties

		/// <summary>
		/// The enrollments primary key.
		/// </summary>
		[Key]
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid? Id { get; set; }

		/// <summary>
		/// The date the enrollment was created.
		/// </summary>
		[Column("timestamp")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public DateTime? Timestamp { get; set; }

		/// <summary>
		/// The foreign key for event regions.
		/// </summary>
		[Column("region_fk")]
		public Guid? RegionFk { get; set; }
        
		/// <summary>
		/// The counter foreign key.
		/// </summary>
		[Column("counter_fk")]
        public Guid? CounterFk { get; set; }

		/// <summary>
		/// Parent region.
		/// </summary>
		[ForeignKey("RegionFk")]
		public RegionEntity Region { get; set; }

		/// <summary>
		/// Parent counters.
		/// </summary>
		[ForeignKey("CounterFk")]
		public CounterEntity Counter { get; set; }

		#endregion
	}
}
