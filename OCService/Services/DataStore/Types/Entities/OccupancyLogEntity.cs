namespace OCService.Services.DataStore.Types.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// CounterManager occupancy log database model.
	/// </summary>
	[Table("occupancy_logs")]
	public class OccupancyLogEntity : IBaseEntity
	{
		#region Public Properties

		/// <summary>
		/// The occupancy log primary key.
		/// </summary>
		[Key]
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid? Id { get; set; }

		/// <summary>
		/// The date the occupancy log was created.
		/// </summary>
		[Column("timestamp")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public DateTime? Timestamp { get; set; }

		/// <summary>
		/// The event region occupancy number.
		/// </summary>
		[Column("occupancy")]
		public int Occupancy { get; set; }

		/// <summary>
		/// The total number of IN events.
		/// </summary>
		[Column("total_in")]
		public long TotalIn { get; set; }

		/// <summary>
		/// The total number of OUT events.
		/// </summary>
		[Column("total_out")]
		public long TotalOut { get; set; }

		/// <summary>
		/// The region foreign key.
		/// </summary>
		[Column("region_fk")]
		public Guid? RegionFk { get; set; }

		/// <summary>
		/// Is the log locked?
		/// </summary>
		[Column("locked")]
		public bool Locked { get; set; }

		/// <summary>
		/// Parent region.
		/// </summary>
		[ForeignKey("RegionFk")]
		public RegionEntity Region { get; set; }
        #endregion
    }
}
