namespace OCService.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("Dranetia\\OccupancyCounter\\Postgresql")]
        public string PostgreSqlRelDir
        {
            get
            {
                return ((string)(this["PostgreSqlRelDir"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("Dranetia\\OccupancyCounter\\PostgresqlBackup")]
        public string DatabaseBackupRelDir
        {
            get
            {
                return ((string)(this["DatabaseBackupRelDir"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("55432")]
        public ushort PostgreSqlPort
        {
            get
            {
                return ((ushort)(this["PostgreSqlPort"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("5443")]
        public ushort WebAppPort
        {
            get
            {
                return ((ushort)(this["WebAppPort"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PreferTcpMetadata
        {
            get
            {
                return ((bool)(this["PreferTcpMetadata"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute(), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("<ENCRYPTION_KEY>")]
        public string EncryptionKey
        {
            get
            {
                return ((string)(this["EncryptionKey"]));
            }
        }
    }
}
