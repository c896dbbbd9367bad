namespace OCService.Services.DataStore.Types.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Event region database model.
	/// </summary>
	[Table("regions")]
	public class RegionEntity : IBaseEntity
	{
		#region Public Properties

		/// <summary>
		/// The region primary key.
		/// </summary>
		[Key]
		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid? Id { get; set; }

		/// <summary>
		/// The date the region was created.
		/// </summary>
		[Column("timestamp")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public DateTime? Timestamp { get; set; }

		/// <summary>
		/// The region name.
		/// </summary>
		[Column("name")]
		public string Name { get; set; }

		/// <summary>
		/// The max occupancy.
		/// </summary>
		[Column("max_occupancy")]
		public int MaxOccupancy { get; set; }
        #endregion
    }
}
