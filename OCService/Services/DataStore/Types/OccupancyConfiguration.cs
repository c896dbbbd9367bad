namespace OCService.Services.DataStore.Types
{
	using System.Data.Entity;
	using Npgsql;

	/// <summary>
	/// Entity Framework configuration class.
	/// </summary>
	internal class OccupancyConfiguration : DbConfiguration
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of <see cref="OccupancyConfiguration"/>.
		/// </summary>
		public OccupancyConfiguration()
		{
			// Register the Npgsql provider factory.
			var invariantName = @"Npgsql";

			// The ADO.NET factory and the Entity Framework provider services must share one
			// invariant name, or Entity Framework cannot resolve the Npgsql provider.
			SetProviderFactory(
				providerInvariantName: invariantName,
				providerFactory: NpgsqlFactory.Instance);

			SetProviderServices(
				providerInvariantName: invariantName,
				provider: NpgsqlServices.Instance);

			SetDefaultConnectionFactory(new NpgsqlConnectionFactory());

			// The schema comes from empty.dump and UpgradeDb; Entity Framework neither creates nor checks it.
			SetDatabaseInitializer<OccupancyContext>(null);
		}

		#endregion
	}
}
