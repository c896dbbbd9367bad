namespace OCService.Services.DataStore.Types
{
	using System;
	using System.IO;
	using OCCommon.Types;

	/// <summary>
	/// Authentication service constant values.
	/// </summary>
	internal class Const
	{
		#region Public Fields

		/// <summary>
		/// The server host.
		/// </summary>
		public const string Host = @"localhost";

		/// <summary>
		/// Database username
		/// </summary>
		public const string Username = @"postgres";

		/// <summary>
		/// Database name
		/// </summary>
		public const string Database = @"occupancycounter";

		/// <summary>
		/// The encryption key, from the settings.
		/// </summary>
		public static string EncryptionKey => Properties.Settings.Default.EncryptionKey;

		#endregion

		#region Public Properties

		/// <summary>
		/// The shared data folder on Windows; elsewhere, where that is the read-only /usr/share, the user's local data folder.
		/// </summary>
		private static readonly string AppDataDir = Environment.GetFolderPath(Path.DirectorySeparatorChar == '\\'
			? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData);

		/// <summary>
		/// The server port.
		/// </summary>
		public static readonly ushort Port = Properties.Settings.Default.PostgreSqlPort;

		/// <summary>
		/// The encryption SQL; the value is passed as parameter @p0, the <see cref="EncryptionKey"/> as @p1.
		/// </summary>
		public static readonly string EncryptSqlFmt = @"SELECT PGP_SYM_ENCRYPT(@p0, @p1)::text";

		/// <summary>
		/// The decryption SQL; the value is passed as parameter @p0, the <see cref="EncryptionKey"/> as @p1.
		/// </summary>
		public static readonly string DecryptSqlFmt = @"SELECT PGP_SYM_DECRYPT(@p0::bytea, @p1)::text";

		/// <summary>
		/// Postgres connection string.
		/// </summary>
		public static readonly string ConnString = $"Host={Host};Port={Port};Username={Username};Database={Database}";

		/// <summary>
		/// The path to the empty <see cref="Database"/> database.
		/// </summary>
		public static readonly string EmptyDatabasePath = Path.Combine(Utils.BaseDir(), "Dependencies", "Postgresql", "database", "empty.dump");

		/// <summary>
		/// The path to store <see cref="Database"/> database information.
		/// </summary>
		public static readonly string DataPath = Path.Combine(AppDataDir, Properties.Settings.Default.PostgreSqlRelDir.Replace('\\', Path.DirectorySeparatorChar));

		/// <summary>
		/// Database backup directory.
		/// </summary>
		public readonly string BackupDir = Path.Combine(AppDataDir,
			Properties.Settings.Default.DatabaseBackupRelDir.Replace('\\', Path.DirectorySeparatorChar));

		#endregion
	}
}
