namespace OCService.Services.DataStore.Types
{
	using System;
	using System.Data.Entity;
	using System.Data.Entity.Core.Objects;
	using System.Data.Entity.Infrastructure;
	using System.Linq;
	using NLog;
	using OCCommon.Extensions;
	using Entities;

	/// <summary>
	/// Entity framework database context.
	/// </summary>
	internal class OccupancyContext : DbContext
	{
		#region Data Entities

		/// <summary>
		/// The threshold table.
		/// </summary>
		public DbSet<ThresholdEntity> Thresholds { get; set; }

		/// <summary>
		/// The camera table.
		/// </summary>
		public DbSet<CameraEntity> Cameras { get; set; }

		/// <summary>
		/// The counter enrollments table.
		/// </summary>
		public DbSet<CounterEnrollmentsEntity> CounterEnrollments { get; set; }

		/// <summary>
		/// The counters table.
		/// </summary>
		public DbSet<CounterEntity> Counters { get; set; }

		/// <summary>
		/// The CounterManager occupancy logs.
		/// </summary>
		public DbSet<OccupancyLogEntity> OccupancyLogs { get; set; }

		/// <summary>
		/// The event regions.
		/// </summary>
		public DbSet<RegionEntity> Regions { get; set; }

		/// <summary>
		/// The VideoXpert server information.
		/// </summary>
		public DbSet<VideoXpertEntity> VideoXpert { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="OccupancyContext"/>.
		/// </summary>
		public OccupancyContext() : this(true)
		{
		}

		/// <summary>
		/// Creates an instance of <see cref="OccupancyContext"/>.
		/// </summary>
		/// <param name="validate">Set to <b>true</b> to validate database initialization is complete.</param>
		public OccupancyContext(bool validate) : base(Const.ConnString)
		{
			// Store the test param value for use later.
			_validate = validate;

			// Disable lazy loading of all properties.
			Configuration.LazyLoadingEnabled = false;
			// With change detection off, SaveChanges sees only entities whose state was set
			// explicitly, so only those reach the SavingChanges handler for trimming and
			// encryption.
			Configuration.AutoDetectChangesEnabled = false;

			// Setup query logging.
			Database.Log = s => Log.Trace(s);

			// Do not continue is not performing validation.
			if (!_validate)
			{
				// A non-validating context attaches no handlers. Entities it loads keep their
				// encrypted text, and entities it saves are neither trimmed nor encrypted.
				return;
			}

			// Hook up to the important events.
			// See: https://msdn.microsoft.com/en-us/library/bb896325.aspx
			// See: https://msdn.microsoft.com/en-us/data/jj592883.aspx?f=255&MSPPError=-2147217396
			IObjectContextAdapter adapter = this;
			// Blocks the constructing thread for up to 15 seconds while the ObjectContext is
			// created, because the handlers below need it.
			TaskExtensions.WaitForTruth(() => adapter.ObjectContext != null, TimeSpan.FromSeconds(15)).Wait();
			adapter.ObjectContext.ObjectMaterialized += ObjectContextObjectMaterialized;
			adapter.ObjectContext.SavingChanges += ObjectContextSavingChanges;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Configure the database model.
		/// </summary>
		/// <param name="modelBuilder"><see cref="DbModelBuilder"/></param>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// Matches the "public" schema named in the raw SQL in Sql.
			modelBuilder.HasDefaultSchema("public");
			base.OnModelCreating(modelBuilder);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Read database entities once loaded from Postgres.
		/// </summary>
		/// <param name="sender">Object sender</param>
		/// <param name="e"><see cref="ObjectMaterializedEventArgs"/></param>
		private void ObjectContextObjectMaterialized(object sender, ObjectMaterializedEventArgs e)
		{
			// Decrypt any data types that are flagged for encryption.
			DecryptProperties(e.Entity);
		}

		/// <summary>
		/// Write database entities to Postgres before saving changes.
		/// </summary>
		/// <param name="sender">Object sender</param>
		/// <param name="e"><see cref="EventArgs"/></param>
		private void ObjectContextSavingChanges(object sender, EventArgs e)
		{
			var context = (ObjectContext)sender;

			// Only added and modified entries are touched. Trimming comes before encryption so the
			// ciphertext holds the trimmed value.
			foreach (var entry in context.ObjectStateManager.GetObjectStateEntries(EntityState.Added | EntityState.Modified))
			{
				TrimStrings(entry.Entity);
				// The entity is changed in place, so after saving, the caller's object holds
				// ciphertext rather than the plain value.
				EncryptProperties(entry.Entity);
			}
		}

		/// <summary>
		/// Clean up unmanaged resources.
		/// </summary>
		/// <param name="disposing">Set to <b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Handlers were attached only when validating, so they are detached only then.
			if (_validate)
			{
				// NOTE: ObjectContext class being null most likely indicates that the
				// Postgres server wasn't running at the time the constructor was called.
				// This is an important check to validate; especially when testing as entity
				// framework raises an exception calling Dispose if the ObjectContext class
				// is not written to the DbContext derived object.
				IObjectContextAdapter adapter = this;
				TaskExtensions.WaitForTruth(() => adapter.ObjectContext != null, TimeSpan.FromSeconds(15)).Wait();

				// Remove event handles.
				adapter.ObjectContext.ObjectMaterialized -= ObjectContextObjectMaterialized;
				adapter.ObjectContext.SavingChanges -= ObjectContextSavingChanges;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Trim <see cref="string"/> values of leading and trailing whitespace.
		/// </summary>
		/// <param name="entity">Entity to trim.</param>
		private void TrimStrings(object entity)
		{
			var properties = entity.GetType()
				.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
				.Where(p => p.CanRead && p.CanWrite) // Get property info for fields with read and write access...
				.Where(p => p.PropertyType == typeof(string)) // Whose string values...
				.Where(p => p.GetGetMethod(true).IsPublic) // With public read access...
				.Where(p => p.GetSetMethod(true).IsPublic) // With public write access...
				.Where(p => p.PropertyType == typeof(string));

			if (properties.Any())
			{
				using (new OccupancyContext())
				{
					// For each property in the collection...
					foreach (var prop in properties)
					{
						// Read the string property.
						var value = prop.GetValue(entity) as string;

						// Validate the string has a value.
						if (value.IsValid())
						{
							var trimmed = value.Trim();
							prop.SetValue(entity, trimmed);
						}
					}
				}
			}
		}

		/// <summary>
		/// Decrypt any string values in <see cref="entity"/>.
		/// </summary>
		/// <param name="entity">Entity to decrypt.</param>
		private void DecryptProperties(object entity)
		{
			// Only properties that declare EncryptAttribute directly are decrypted. Non-string
			// values become null through the cast and are skipped.
			var properties = entity.GetType().GetProperties()
				.Where(p => Attribute.IsDefined(p, typeof(Attributes.EncryptAttribute), false));

			if (properties.Any())
			{
				using (var context = new OccupancyContext())
				{
					// For each property in the collection...
					foreach (var prop in properties)
					{
						// Read the string property.
						var value = prop.GetValue(entity) as string;

						// Validate the string has a value.
						if (value.IsValid())
						{
							// NOTE: Must decrypt values in the database and not locally. Since the re-encrypted
							// value will differ the to the originally saved value. Meaning that entity will be
							// marked as "Modified" rather than "Unchanged" and updates will be committed to the
							// database table on next save; which we don't want to happen. Using raw SQL
							// to decrypt values is required here in order to maintain data integrity.
							var decrypted = context.Database.SqlQuery<string>(Const.DecryptSqlFmt, value, Const.EncryptionKey).FirstOrDefault();
							prop.SetValue(entity, decrypted);
						}
					}
				}
			}
		}

		/// <summary>
		/// Encrypt any string values in <see cref="entity"/> that should be encrypted per the <see cref="Attributes.EncryptAttribute"/>.
		/// </summary>
		/// <param name="entity">Entity to encrypt.</param>
		private void EncryptProperties(object entity)
		{
			var properties = entity.GetType().GetProperties()
				.Where(p => Attribute.IsDefined(p, typeof(Attributes.EncryptAttribute), false));

			if (properties.Any())
			{
				using (var context = new OccupancyContext())
				{
					// For each property in the collection...
					foreach (var prop in properties)
					{
						// Read the string property.
						var value = prop.GetValue(entity) as string;

						// Validate the string has a value.
						if (value.IsValid())
						{
							// NOTE: Must encrypt values in the database and not locally. Since the re-encrypted
							// value will differ the to the originally saved value. Meaning that entity will be
							// marked as "Modified" rather than "Unchanged" and updates will be committed to the
							// database table on next save; which we don't want to happen. Using raw SQL
							// to encrypt values is required here in order to maintain data integrity.
							var encrypted = context.Database.SqlQuery<string>(Const.EncryptSqlFmt, value, Const.EncryptionKey).FirstOrDefault();
							// The stored value is the text form of the bytea ciphertext.
							// DecryptSqlFmt casts it back with ::bytea.
							prop.SetValue(entity, encrypted);
						}
					}
				}
			}
		}

		#endregion

		#region Private Fields
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Decides whether the materialize and save handlers are attached in the constructor and
		/// detached in Dispose.
		/// </summary>
		private bool _validate;
		#endregion
	}
}
