/*
 * Holds PostgreSQL statements as constants. Migrate creates and seeds the system table and alters
 * the cameras and occupancy_logs tables, but only when the system table is absent.
 */
namespace OCService.Services.DataStore.Types
{
    internal class Sql
    {
        public const string Migrate = @"DO $$ BEGIN IF EXISTS ( SELECT * FROM information_schema.""tables"" WHERE table_schema = 'public' AND table_catalog = 'occupancycounter' AND table_name = 'system' ) THEN raise notice 'exists'; ELSE CREATE TABLE ""public"".""system"" (""version"" int4 NOT NULL DEFAULT 0); INSERT INTO ""public"".""system"" (""version"") VALUES ('2'); ALTER TABLE ""public"".""cameras"" DROP COLUMN ""username""; ALTER TABLE ""public"".""cameras"" DROP COLUMN ""password""; ALTER TABLE ""public"".""occupancy_logs"" ADD COLUMN ""locked"" bool DEFAULT 'false'; END IF; END $$;";

        /// <summary>
        /// The {0} placeholder takes a timestamp. Among unlocked logs older than it, each region
        /// keeps its newest and the rest are deleted.
        /// </summary>
        public const string PruneFmt = @"DELETE FROM ""public"".occupancy_logs del USING ( SELECT *, ROW_NUMBER() over( PARTITION BY logs.""region_fk"" ORDER BY timestamp DESC ) AS row_num FROM ""public"".occupancy_logs logs WHERE logs.""timestamp"" < '{0}' AND NOT logs.""locked"" ) as sub WHERE sub.""id"" = del.""id"" AND sub.""row_num"" > 1;";
    }
}
