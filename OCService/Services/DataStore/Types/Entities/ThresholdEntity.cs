namespace OCService.Services.DataStore.Types.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Threshold database model.
	/// </summary>
	[Table("thresholds")]
	public class ThresholdEntity : IBaseEntity
	{
		#region Public Properties
		/// <summary>
		/// The threshold primary key.
		/// </summary>
		[Key]
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid? Id { get; set; }

		/// <summary>
		/// The date the threshold was created.
		/// </summary>
		[Column("timestamp")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public DateTime? Timestamp { get; set; }

		/// <summary>
		/// The region foreign key.
		/// </summary>
		[Column("region_fk")]
        public Guid? RegionFk { get; set; }

		/// <summary>
		/// The name of the threshold.
		/// </summary>
		[Column("name")]
		public string Name { get; set; }

		/// <summary>
		/// The people threshold.
		/// </summary>
		[Column("threshold")]
		public int Threshold { get; set; }

		/// <summary>
		/// The direction to measure threshold:
		/// In - Measure occupancy IN events and OUT events.
		/// Out - Measure occupancy IN events only.
		/// </summary>
		[Column("direction")]
		public string Direction { get; set; }

		/// <summary>
		/// Parent region.
		/// </summary>
		[ForeignKey("RegionFk")]
		public RegionEntity Region { get; set; }
        #endregion
    }
}
