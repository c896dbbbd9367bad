/*
 * Runs a local PostgreSQL server in Const.DataPath through its command-line tools, and reads and
 * writes its tables through OccupancyContext. Start builds and restores the data directory when it
 * is missing, starts the server, sets the database time zone and applies a one-time schema
 * upgrade. It then starts a loop that prunes old occupancy logs every 15 minutes, and Stop cancels
 * and awaits that loop before stopping the server. The data methods, apart from Start and Stop,
 * return early while IsStarted is false and log any exception instead of throwing, so callers get
 * an empty, null or false result. The newest log per region is kept in a dictionary that
 * GetOccupancyLog fills under a semaphore and that saves of logs update.
 */
using Npgsql;
using NLog;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Types;
using OCService.Services.DataStore.Types;
using OCService.Services.DataStore.Types.Entities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace OCService.Services.DataStore
{
  /// <summary>
  /// A single instance owns the latest-log cache, its semaphore and the prune task. Calling Start
  /// while started, or Stop while stopped, only logs and returns.
  /// </summary>
  internal class DataStoreSvc : IDataStoreSvc
  {
    #region PUBLIC PROPERTIES

    /// <summary>
    /// Becomes true only at the end of a Start that threw nothing, and false only when Stop
    /// completes.
    /// </summary>
    public bool IsStarted { get; set; }
    /// <summary>
    /// Holds the message of the last exception thrown inside Start or Stop, and is set to an empty
    /// string when either one succeeds.
    /// </summary>
    public string Error { get; set; }

    #endregion PUBLIC PROPERTIES

    #region PRIVATE CONSTANTS

    /// <summary>
    /// Tool names are passed as the file name to Utils.RunProcess with no directory in front of
    /// them.
    /// </summary>
    private const string PgCtl = "pg_ctl";
    private const string InitDb = "initdb";
    private const string PgDump = "pg_dump";
    private const string PgRestore = "pg_restore";
    private const string CreateDb = "createdb";

    #endregion PRIVATE CONSTANTS

    #region CTOR

    public DataStoreSvc()
    {
      // Only the cache and its lock are made here. The prune token source and task are created
      // anew on each Start.
      _latestLogs = new ConcurrentDictionary<Guid, OccupancyLogEntity>();
      // A single-permit semaphore, so only one GetOccupancyLog call at a time checks and fills the
      // cache.
      _latestLogsLock = new SemaphoreSlim(initialCount: 1, maxCount: 1);
    }

    #endregion CTOR

    #region PUBLIC METHODS

    public async Task Start()
    {
      if (IsStarted)
      {
        Log.Info("Attempted to Start, already started");
        return;
      }

      try
      {
        // Pooled connections are dropped before the server starts, so no connection from an
        // earlier server process is reused.
        NpgsqlConnection.ClearAllPools();

        // Init does work only when the data directory is missing, and in that case it already
        // leaves the server running before the start below.
        await Init();
        // The boolean result of RunProcess is not checked here, so a start that returns false does
        // not stop Start; only an exception does.
        await Utils.RunProcess(filename: PgCtl, arguments: $"--pgdata=\"{Const.DataPath}\" --options=\"-F -p {Const.Port} -k ''\" --log=\"{Path.Combine(Const.DataPath, "postgresql.log")}\" start");

        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          // Setting the time zone on the database makes sessions opened from now on use UTC, and
          // pg_reload_conf then reloads the server configuration.
          ctx.Database.ExecuteSqlCommand("ALTER DATABASE occupancycounter SET timezone TO 'UTC'");
          ctx.Database.ExecuteSqlCommand("SELECT pg_reload_conf()");
        }

        // The upgrade runs before IsStarted is set, on its own context.
        await UpgradeDb();

        // A new source is made on every Start because Stop cancels the previous one, and a
        // cancelled source stays cancelled.
        _pruneCts = new CancellationTokenSource();
        // The task is kept so that Stop can await the end of the loop.
        _pruneTask = TaskExtensions.RunLong(PruneTask);

        // This is reached only if no step above threw. On an exception, Error holds the message
        // and IsStarted stays false, so Start can be called again.
        IsStarted = true;
        Error = string.Empty;
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while Start");
        Error = e.Message;
      }
    }

    public async Task Stop()
    {
      if (!IsStarted)
      {
        Log.Info("Attempted to Stop, already stopped");
        return;
      }

      try
      {
        // The loop is cancelled and awaited before pg_ctl stop, so no prune query is in flight
        // while the server shuts down.
        _pruneCts.Cancel();
        await _pruneTask;

        await Utils.RunProcess(filename: PgCtl, arguments: $"--pgdata=\"{Const.DataPath}\" --options=\"-F -p {Const.Port}\" stop");

        // Pools are cleared because their connections belonged to the server that just stopped.
        // The cache is emptied so that the next Start reads the latest logs from the database
        // again.
        NpgsqlConnection.ClearAllPools();
        _latestLogs.Clear();

        // If any step above throws, IsStarted stays true, so a later Stop runs all the steps
        // again.
        IsStarted = false;
        Error = string.Empty;
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while Stop");
        Error = e.Message;
      }
    }

    #endregion PUBLIC METHODS

    #region PRIVATE METHODS

    /// <summary>
    /// When the data directory is missing, it is created and the tools run in order: initdb, then
    /// pg_ctl start, then createdb, then pg_restore of Const.EmptyDatabasePath into the new
    /// database. If the directory already exists, nothing is done.
    /// </summary>
    private async Task Init()
    {
      if (!Directory.Exists(Const.DataPath))
      {
        try
        {
          Directory.CreateDirectory(Const.DataPath);
          // The || chain short-circuits, so the first tool that returns false skips the ones after
          // it and leads to the throw.
          if (!await Utils.RunProcess(InitDb, $"--pgdata=\"{Const.DataPath}\" --encoding=utf8 --username=postgres --auth=trust") ||
              !await Utils.RunProcess(PgCtl, $"--pgdata=\"{Const.DataPath}\" --options=\"-F -p {Const.Port} -k ''\" --log=\"{Path.Combine(Const.DataPath, "postgresql.log")}\" start") ||
              !await Utils.RunProcess(CreateDb, $"--host=\"localhost\" --port={Const.Port} --username=postgres --owner=postgres --template=template0 occupancycounter") ||
              !await Utils.RunProcess(PgRestore, $"--host=\"localhost\" --port={Const.Port} --username=postgres --single-transaction --clean --if-exists --dbname=occupancycounter \"{Const.EmptyDatabasePath}\""))
          {
            throw new InvalidOperationException("Unable to set up the database in " + Const.DataPath);
          }
        }
        catch (Exception e)
        {
          Log.Error(e, "Threw while Init");
          // Undo the setup, so the next start sets the database up again
          await Utils.RunProcess(PgCtl, $"--pgdata=\"{Const.DataPath}\" stop");
          // The recursive delete removes the half-built cluster, so the existence check above
          // fails again on the next Start.
          Directory.Delete(Const.DataPath, true);
          throw;
        }
      }
    }

    /// <summary>
    /// The public.system table is used as a marker. When it is missing, the DO block creates it
    /// with version 2, drops the username and password columns from cameras, and adds a locked
    /// column to occupancy_logs with a default of false. When it exists, the block only raises a
    /// notice, so the changes are applied once per database. The table_catalog check ties this to
    /// the occupancycounter database.
    /// </summary>
    private async Task UpgradeDb()
    {
      using (OccupancyContext ctx = new OccupancyContext(validate: false))
      {
        //kinda hacky but this checks if the 'system' table exists, if not create it and set the 'version'
        //then drop some columns that are unnecessary
        await ctx.Database.ExecuteSqlCommandAsync(@"
DO $$ BEGIN
IF EXISTS (
    SELECT * FROM information_schema.""tables""
    WHERE table_schema = 'public' AND table_catalog = 'occupancycounter' AND table_name = 'system'
) THEN raise notice 'exists';
ELSE
    CREATE TABLE ""public"".""system"" (""version"" int4 NOT NULL DEFAULT 0);
    INSERT INTO ""public"".""system"" (""version"") VALUES ('2');
    ALTER TABLE ""public"".""cameras"" DROP COLUMN ""username"";
    ALTER TABLE ""public"".""cameras"" DROP COLUMN ""password"";
    ALTER TABLE ""public"".""occupancy_logs"" ADD COLUMN ""locked"" bool DEFAULT 'false';
END IF; END $$;
");
      }
    }

    /// <summary>
    /// Each pass deletes unlocked logs older than four hours, except the newest such log in each
    /// region. ROW_NUMBER, partitioned by region_fk and ordered by timestamp descending, gives 1 to
    /// that newest old row, and only rows numbered above 1 are deleted. For example, if one region
    /// has unlocked rows 5, 6 and 7 hours old, the 5-hour row stays and the other two go. Any
    /// exception is logged and ends the loop until the next Start.
    /// </summary>
    private async Task PruneTask()
    {
      try
      {
        while (!_pruneCts.IsCancellationRequested)
        {
          using (OccupancyContext ctx = new OccupancyContext(validate: false))
          {
            // The cutoff is worked out again on every pass and put straight into the SQL text as a
            // quoted literal.
            string rfc3339 = DateTime.UtcNow.AddHours(value: -4).ToRfc3339(); //anything older than 4 hours, delete
            await ctx.Database.ExecuteSqlCommandAsync($@"
DELETE FROM ""public"".occupancy_logs del USING (
    SELECT *, ROW_NUMBER()
    over( PARTITION BY logs.""region_fk""
    ORDER BY timestamp DESC) AS row_num
    FROM ""public"".occupancy_logs logs
    WHERE logs.""timestamp"" < '{rfc3339}' AND NOT logs.""locked""
) as sub WHERE sub.""id"" = del.""id""
AND sub.""row_num"" > 1;
");
          }

          // The loop condition is checked again once this delay returns, so a cancel from Stop is
          // seen at the next check.
          await TaskExtensions.ShortcutDelay(TimeSpan.FromMinutes(value: 15), _pruneCts.Token);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while PruneTask");
      }
    }

    /// <summary>
    /// Writes a custom-format dump (--format=c) of the database to path and returns the tool's
    /// boolean result. A path that contains a double quote is refused, because the path is wrapped
    /// in double quotes inside the argument string.
    /// </summary>
    public async Task<bool> BackupDatabase(string path)
    {
      bool success = false;
      if (!IsStarted)
      {
        Log.Info("Attempted to BackupDatabase, not started");
        return success;
      }

      if (path != null && path.Contains("\""))
      {
        Log.Info("Attempted to BackupDatabase, invalid path");
        return success;
      }

      try
      {
        success = await Utils.RunProcess(filename: PgDump, arguments: $"--host=\"localhost\" --port={Const.Port} --username=postgres --format=c --dbname=occupancycounter --file=\"{path}\"");
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while BackupDatabase");
      }
      return success;
    }

    /// <summary>
    /// Restores a custom-format file into the running database in a single transaction. --clean
    /// --if-exists drops existing objects before they are recreated. Paths are checked for double
    /// quotes the same way as in BackupDatabase.
    /// </summary>
    public async Task<bool> RestoreDatabase(string path)
    {
      bool success = false;
      if (!IsStarted)
      {
        Log.Info("Attempted to RestoreDatabase, not started");
        return success;
      }

      if (path != null && path.Contains("\""))
      {
        Log.Info("Attempted to RestoreDatabase, invalid path");
        return success;
      }

      try
      {
        success = await Utils.RunProcess(filename: PgRestore, arguments: $"--host=\"localhost\" --port={Const.Port} --username=postgres --single-transaction --clean --if-exists --dbname=occupancycounter \"{path}\"");
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while RestoreDatabase");
      }
      return success;
    }

    /// <summary>
    /// Returns the first VideoXpert row without tracking, or null when the table is empty, the
    /// service is not started or the query throws. No ordering is applied, so if there are several
    /// rows, the database picks which one comes first.
    /// </summary>
    public async Task<VideoXpertEntity> GetVideoXpert()
    {
      VideoXpertEntity entity = null;
      if (!IsStarted)
      {
        Log.Info("Attempted to GetVideoXpert, not started");
        return entity;
      }

      try
      {
        using (OccupancyContext ctx = new OccupancyContext())
        {
          entity = await ctx.VideoXpert.AsNoTracking().FirstOrDefaultAsync();
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetVideoXpert");
      }
      return entity;
    }

    /// <summary>
    /// Returns every region without tracking. On error the list stays empty, so a failure looks the
    /// same as having no regions.
    /// </summary>
    public async Task<IEnumerable<RegionEntity>> GetAllRegions()
    {
      List<RegionEntity> entities = new List<RegionEntity>();
      if (!IsStarted)
      {
        Log.Info("Attempted to GetAllRegions, not started");
        return entities;
      }

      try
      {
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          List<RegionEntity> results = await ctx.Regions.AsNoTracking().ToListAsync();
          entities.AddRange(results);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetAllRegions");
      }
      return entities;
    }

    /// <summary>
    /// FindAsync looks up by primary key on a new context that is disposed right after, and returns
    /// null when there is no match.
    /// </summary>
    public async Task<RegionEntity> GetRegion(Guid regionId)
    {
      RegionEntity entity = null;
      if (!IsStarted)
      {
        Log.Info("Attempted to GetRegion, not started");
        return entity;
      }

      try
      {
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          entity = await ctx.Regions.FindAsync(regionId);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetRegion");
      }
      return entity;
    }

    /// <summary>
    /// Filters enrollments by predicate, projects each one to its region and removes duplicates, so
    /// a region enrolled with three counters appears once. Regions with no enrollment are never
    /// returned.
    /// </summary>
    public async Task<IEnumerable<RegionEntity>> GetEnrolledRegions(System.Linq.Expressions.Expression<Func<CounterEnrollmentsEntity, bool>> predicate = null)
    {
      List<RegionEntity> entities = new List<RegionEntity>();
      if (!IsStarted)
      {
        Log.Info("Attempted to GetRegions, not started");
        return entities;
      }

      try
      {
        // A null predicate becomes one that matches every row, so Where always gets an expression.
        predicate = predicate ?? (_ => true);
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          List<RegionEntity> results = await ctx.CounterEnrollments
          .AsNoTracking()
          .Include(ce => ce.Region)
          .Include(ce => ce.Counter)
          .Where(predicate)
          .Select(ce => ce.Region)
          .Distinct()
          .ToListAsync();

          entities.AddRange(results);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetRegions");
      }
      return entities;
    }

    /// <summary>
    /// Returns cameras matching predicate without tracking, or all cameras when predicate is null.
    /// </summary>
    public async Task<IEnumerable<CameraEntity>> GetCameras(System.Linq.Expressions.Expression<Func<CameraEntity, bool>> predicate = null)
    {
      List<CameraEntity> entities = new List<CameraEntity>();
      if (!IsStarted)
      {
        Log.Info("Attempted to GetCameras, not started");
        return entities;
      }

      try
      {
        predicate = predicate ?? (_ => true);
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          List<CameraEntity> results = await ctx.Cameras.AsNoTracking().Where(predicate).ToListAsync();
          entities.AddRange(results);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetCameras");
      }
      return entities;
    }

    /// <summary>
    /// Works like GetEnrolledRegions but projects each enrollment to its counter, includes the
    /// counter's camera and removes duplicate counters.
    /// </summary>
    public async Task<IEnumerable<CounterEntity>> GetEnrolledCounters(System.Linq.Expressions.Expression<Func<CounterEnrollmentsEntity, bool>> predicate = null)
    {
      List<CounterEntity> entities = new List<CounterEntity>();
      if (!IsStarted)
      {
        Log.Info("Attempted to GetCounters, not started");
        return entities;
      }

      try
      {
        predicate = predicate ?? (_ => true);
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          List<CounterEntity> results = await ctx.CounterEnrollments
          .AsNoTracking()
          .Include(ce => ce.Region)
          .Include(ce => ce.Counter)
          .Where(predicate)
          .Select(ce => ce.Counter)
          .Include(c => c.Camera)
          .Distinct()
          .ToListAsync();

          entities.AddRange(results);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetCounters");
      }
      return entities;
    }

    /// <summary>
    /// Returns the matching enrollments with their region, counter and the counter's camera loaded.
    /// </summary>
    public async Task<IEnumerable<CounterEnrollmentsEntity>> GetCounterEnrollments(System.Linq.Expressions.Expression<Func<CounterEnrollmentsEntity, bool>> predicate = null)
    {
      List<CounterEnrollmentsEntity> entities = new List<CounterEnrollmentsEntity>();
      if (!IsStarted)
      {
        Log.Info("Attempted to GetCounterEnrollments, not started");
        return entities;
      }

      try
      {
        predicate = predicate ?? (_ => true);
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          List<CounterEnrollmentsEntity> results = await ctx.CounterEnrollments
          .AsNoTracking()
          .Include(ce => ce.Region)
          .Include(ce => ce.Counter)
          .Include(ce => ce.Counter.Camera)
          .Where(predicate)
          .ToListAsync();

          entities.AddRange(results);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetCounterEnrollments");
      }
      return entities;
    }

    /// <summary>
    /// Returns the matching thresholds with their region loaded.
    /// </summary>
    public async Task<IEnumerable<ThresholdEntity>> GetThresholds(System.Linq.Expressions.Expression<Func<ThresholdEntity, bool>> predicate = null)
    {
      List<ThresholdEntity> entities = new List<ThresholdEntity>();
      if (!IsStarted)
      {
        Log.Info("Attempted to GetThresholds, not started");
        return entities;
      }

      try
      {
        predicate = predicate ?? (_ => true);
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          List<ThresholdEntity> results = await ctx.Thresholds
          .AsNoTracking()
          .Include(a => a.Region)
          .Where(predicate)
          .ToListAsync();

          entities.AddRange(results);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetThresholds");
      }
      return entities;
    }

    /// <summary>
    /// Returns the newest log for a region, taking it from the cache first. On a miss it queries
    /// the log with the latest timestamp, with its Region loaded, and caches it. Because Region is
    /// set, UpdateLatestLog accepts it. The result is null when the region has no logs.
    /// </summary>
    public async Task<OccupancyLogEntity> GetOccupancyLog(Guid regionId)
    {
      OccupancyLogEntity entity = null;
      if (!IsStarted)
      {
        Log.Info("Attempted to GetOccupancyLog, not started");
        return entity;
      }

      try
      {
        await _latestLogsLock.WaitAsync();
        if (!_latestLogs.TryGetValue(regionId, out entity))
        {
          //if we haven't logged it, get the database entry
          using (OccupancyContext ctx = new OccupancyContext(validate: false))
          {
            OccupancyLogEntity lastLog = await ctx.OccupancyLogs
            .AsNoTracking()
            .Include(ol => ol.Region)
            .Where(ol => ol.Region.Id == regionId)
            .OrderByDescending(ol => ol.Timestamp)
            .FirstOrDefaultAsync();

            if (lastLog != null)
            {
              entity = lastLog;
              UpdateLatestLog(entity);
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetOccupancyLog");
      }
      // The release sits after the catch, so the permit is returned whether the lookup threw or
      // not.
      _latestLogsLock.Release();
      return entity;
    }

    /// <summary>
    /// Returns only logs with Locked set for the region whose timestamps lie strictly between start
    /// and end, oldest first. A log stamped exactly at start is excluded. Both bounds are first
    /// converted with ToUniversalTime, which treats a DateTime of Unspecified kind as local time.
    /// </summary>
    public async Task<IEnumerable<OccupancyLogEntity>> GetOccupancyLogs(Guid regionId, DateTime start, DateTime end, System.Linq.Expressions.Expression<Func<OccupancyLogEntity, bool>> predicate = null)
    {
      List<OccupancyLogEntity> entities = new List<OccupancyLogEntity>();
      if (!IsStarted)
      {
        Log.Info("Attempted to GetOccupancyLogs, not started");
        return entities;
      }

      start = start.ToUniversalTime();
      end = end.ToUniversalTime();
      try
      {
        predicate = predicate ?? (_ => true);
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          List<OccupancyLogEntity> results = await ctx.OccupancyLogs
          .AsNoTracking()
          .Include(ol => ol.Region)
          .Where(ol => ol.Region.Id == regionId)
          .Where(ol => ol.Locked)
          .Where(ol => ol.Timestamp > start)
          .Where(ol => ol.Timestamp < end)
          .Where(predicate)
          .OrderBy(ol => ol.Timestamp)
          .ToListAsync();

          entities.AddRange(results);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetOccupancyLogs");
      }
      return entities;
    }

    /// <summary>
    /// The new enrollment leaves Id unset, so PreSaveUpdate marks it Added, and SaveEntity stores
    /// it on its own context. The result is true only when that save reports exactly one change.
    /// </summary>
    public async Task<bool> ConnectCounter(Guid regionId, Guid counterId)
    {
      bool success = false;
      if (!IsStarted)
      {
        Log.Info("Attempted to ConnectCounter, not started");
        return success;
      }

      try
      {
        CounterEnrollmentsEntity entity = new CounterEnrollmentsEntity
        {
          RegionFk = regionId,
          CounterFk = counterId,
        };

        using (OccupancyContext ctx = new OccupancyContext())
        {
          entity = ctx.CounterEnrollments.Add(entity);
          entity = await SaveEntity(entity);
          success = entity != null;
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while ConnectCounter");
      }
      return success;
    }

    /// <summary>
    /// Finds the first enrollment that matches both keys and deletes it through SaveEntity. The
    /// result is false when nothing matches, and only one row is removed even if several share the
    /// pair.
    /// </summary>
    public async Task<bool> DisconnectCounter(Guid regionId, Guid counterId)
    {
      bool success = false;
      if (!IsStarted)
      {
        Log.Info("Attempted to DisconnectCounter, not started");
        return success;
      }

      try
      {
        using (OccupancyContext ctx = new OccupancyContext())
        {
          CounterEnrollmentsEntity entity = await ctx.CounterEnrollments
          .AsNoTracking()
          .FirstOrDefaultAsync(ce => ce.RegionFk.Value == regionId && ce.CounterFk.Value == counterId);

          if (entity != null)
          {
            entity = await SaveEntity(entity, delete: true);
            success = entity != null;
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while DisconnectCounter");
      }
      return success;
    }

    /// <summary>
    /// Deletes the counter only when it exists and no enrollment refers to it. A missing counter,
    /// or one that is still enrolled, gives false with no change.
    /// </summary>
    public async Task<bool> DeleteIfNotEnrolled(Guid counterId)
    {
      bool success = false;
      if (!IsStarted)
      {
        Log.Info("Attempted to DeleteIfNotEnrolled, not started");
        return success;
      }

      try
      {
        using (OccupancyContext ctx = new OccupancyContext())
        {
          CounterEntity counter = await ctx.Counters
          .AsNoTracking()
          .FirstOrDefaultAsync(c => c.Id.Value == counterId);

          if (counter != null)
          {
            bool anyEnrolled = await ctx.CounterEnrollments
              .AsNoTracking()
              .AnyAsync(ce => ce.CounterFk.Value == counterId);


            if (!anyEnrolled)
            {
              CounterEntity updated = await SaveEntity(counter, delete: true);
              success = updated != null;
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while DeleteIfNotEnrolled");
      }
      return success;
    }

    /// <summary>
    /// Deletes the camera only when it exists and no counter refers to it through CameraFk.
    /// Otherwise it returns false and changes nothing.
    /// </summary>
    public async Task<bool> DeleteIfOrphaned(Guid cameraId)
    {
      bool success = false;
      if (!IsStarted)
      {
        Log.Info("Attempted to DeleteIfOrphaned, not started");
        return success;
      }

      try
      {
        using (OccupancyContext ctx = new OccupancyContext())
        {
          CameraEntity camera = await ctx.Cameras
          .AsNoTracking()
          .FirstOrDefaultAsync(c => c.Id.Value == cameraId);

          if (camera != null)
          {
            bool anyCounters = await ctx.Counters
              .AsNoTracking()
              .AnyAsync(c => c.CameraFk.Value == cameraId);


            if (!anyCounters)
            {
              CameraEntity updated = await SaveEntity(camera, delete: true);
              success = updated != null;
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while DeleteIfOrphaned");
      }
      return success;
    }

    /// <summary>
    /// Truncates the tables one statement at a time with CASCADE, which also empties any table
    /// holding foreign keys to them. The system table is not in the list, so the version marker
    /// stays. If a statement fails, the tables truncated before it stay empty and the result is
    /// false.
    /// </summary>
    public async Task<bool> DeleteAllData()
    {
      bool success = false;
      if (!IsStarted)
      {
        Log.Info("Attempted to DeleteAllData, not started");
        return success;
      }

      try
      {
        using (OccupancyContext ctx = new OccupancyContext(validate: false))
        {
          await ctx.Database.ExecuteSqlCommandAsync(@"TRUNCATE TABLE ""public"".""cameras"" CASCADE");
          await ctx.Database.ExecuteSqlCommandAsync(@"TRUNCATE TABLE ""public"".""counter_enrollments"" CASCADE");
          await ctx.Database.ExecuteSqlCommandAsync(@"TRUNCATE TABLE ""public"".""counters"" CASCADE");
          await ctx.Database.ExecuteSqlCommandAsync(@"TRUNCATE TABLE ""public"".""occupancy_logs"" CASCADE");
          await ctx.Database.ExecuteSqlCommandAsync(@"TRUNCATE TABLE ""public"".""regions"" CASCADE");
          await ctx.Database.ExecuteSqlCommandAsync(@"TRUNCATE TABLE ""public"".""thresholds"" CASCADE");
          await ctx.Database.ExecuteSqlCommandAsync(@"TRUNCATE TABLE ""public"".""videoxpert"" CASCADE");
        }
        success = true;
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while DeleteAllData");
      }
      return success;
    }

    /// <summary>
    /// Attaches the entity to a new context as Added, Modified or Deleted, saves it, and returns it
    /// only when SaveChangesAsync reports exactly one change. Any other count returns default even
    /// though the save has already run. For example, a new occupancy log with a null Id is
    /// inserted, the count is 1, and PostSaveUpdate then updates the cache for its region.
    /// </summary>
    public async Task<T> SaveEntity<T>(T baseEntity, bool delete = false) where T : IBaseEntity
    {
      T savedEntity = default(T);
      if (!IsStarted)
      {
        Log.Info("Attempted to SaveEntity, not started");
        return savedEntity;
      }

      if (baseEntity == null)
      {
        Log.Debug("Attempted to SaveEntity, but it was null");
        return savedEntity;
      }

      try
      {
        // Only occupancy logs are saved on a context with validation off.
        bool validate = ShouldValidate(baseEntity);
        using (OccupancyContext ctx = new OccupancyContext(validate))
        {
          PreSaveUpdate(ctx, baseEntity, delete);

          int save = await ctx.SaveChangesAsync();
          if (save == 1)
          {
            PostSaveUpdate(ctx, baseEntity, delete);
            savedEntity = baseEntity;
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while SaveEntity");
      }
      return savedEntity;
    }

    public async Task<IEnumerable<T>> SaveEntities<T>(IEnumerable<T> baseEntities, bool delete = false) where T : IBaseEntity
    {
      List<T> savedEntities = new List<T>();
      if (!IsStarted)
      {
        Log.Info("Attempted to SaveEntities, not started");
        return savedEntities;
      }

      // A null or empty input is returned as it is, not as the new list.
      if (baseEntities == null || !baseEntities.Any())
      {
        Log.Debug("Attempted to SaveEntities, but they were null/empty");
        return baseEntities;
      }

      try
      {
        using (OccupancyContext ctx = new OccupancyContext())
        {
          foreach (T bs in baseEntities)
          {
            PreSaveUpdate(ctx, bs, delete);
          }

          // All entities are saved in one SaveChangesAsync call. If at least one change is
          // reported, every input gets PostSaveUpdate and is returned, even when the count falls
          // short, which is only logged. For example, with three entities and a count of 2, an
          // error is logged and all three are returned.
          int save = await ctx.SaveChangesAsync();
          if (save > 0)
          {
            if (save != baseEntities.Count())
            {
              Log.Error("Unable to update all entities requested");
            }

            foreach (T bs in baseEntities)
            {
              PostSaveUpdate(ctx, bs, delete);
            }
            savedEntities.AddRange(baseEntities);
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while SaveEntities");
      }
      return savedEntities;
    }

    /// <summary>
    /// Only OccupancyLogEntity gives false; every other type, listed or not, keeps the default of
    /// true.
    /// </summary>
    private bool ShouldValidate(IBaseEntity baseEntity)
    {
      bool validate = true;
      if (baseEntity is ThresholdEntity ||
          baseEntity is CameraEntity ||
          baseEntity is CounterEnrollmentsEntity ||
          baseEntity is CounterEntity)
      {
        //add more as we go
        //always validate
      }
      else if (baseEntity is OccupancyLogEntity)
      {
        validate = false;
      }
      else if (baseEntity is RegionEntity ||
        baseEntity is VideoXpertEntity)
      {
        //add more as we go
      }
      else
      {
        //add more as we go
        //default to true
      }
      return validate;
    }

    /// <summary>
    /// Sets the state without loading the row first. Delete takes priority; otherwise a null Id
    /// means a new row (Added) and any Id means an update of all mapped columns (Modified).
    /// </summary>
    private void PreSaveUpdate(OccupancyContext ctx, IBaseEntity baseEntity, bool delete = false)
    {
      if (delete)
      {
        ctx.Entry(baseEntity).State = EntityState.Deleted;
        return;
      }

      ctx.Entry(baseEntity).State = (baseEntity.Id == null ? EntityState.Added : EntityState.Modified);
    }

    /// <summary>
    /// Only occupancy logs need work after a save: the cache entry for the log's region is
    /// replaced, or removed on delete.
    /// </summary>
    private void PostSaveUpdate(OccupancyContext ctx, IBaseEntity baseEntity, bool delete = false)
    {
      if (baseEntity is ThresholdEntity ||
          baseEntity is CameraEntity ||
          baseEntity is CounterEnrollmentsEntity ||
          baseEntity is CounterEntity ||
          baseEntity is RegionEntity)
      {
        //nothing to do
      }
      else if (baseEntity is OccupancyLogEntity occupancyLog)
      {
        UpdateLatestLog(occupancyLog, delete: delete);
      }
      else
      {
        //add more as we go
      }
    }

    /// <summary>
    /// The region key comes from regionId when it is given, else from the entity's RegionFk; with
    /// neither, nothing changes. On delete, the region's entry is removed whether or not it holds
    /// this particular log.
    /// </summary>
    private void UpdateLatestLog(OccupancyLogEntity entity, Guid? regionId = null, bool delete = false)
    {
      Guid? latestRegionId = null;
      if (regionId != null)
      {
        latestRegionId = regionId.Value;
      }
      else if (entity.RegionFk != null)
      {
        latestRegionId = entity.RegionFk.Value;
      }

      if (latestRegionId != null)
      {
        if (!delete)
        {
          //a region's first log is cached on its next read, with its region
          if (entity.Region == null && !_latestLogs.ContainsKey(latestRegionId.Value)) return;
          // A saved log always replaces the stored entry, whatever the two timestamps are. For
          // example, a log saved with RegionFk set and Region null replaces the cached one and
          // takes its Region; if there is no cached entry, the check above skipped it and
          // GetOccupancyLog loads it later.
          _latestLogs.AddOrUpdate(latestRegionId.Value, entity, (g, storedEntity) =>
          {
            //since we're not loading navigation
            //with EF, we need to copy it over from storedEntity
            entity.Region = storedEntity.Region;
            return entity;
          });
        }
        else
        {
          _latestLogs.TryRemove(latestRegionId.Value, out _);
        }
      }
    }

    #endregion PRIVATE METHODS

    #region PRIVATE FIELDS

    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Maps a region id to the newest occupancy log known for it. GetOccupancyLog and log saves
    /// fill it, and Stop clears it.
    /// </summary>
    private ConcurrentDictionary<Guid, OccupancyLogEntity> _latestLogs;
    private SemaphoreSlim _latestLogsLock;
    /// <summary>
    /// Both are null until the first Start, which sets them; Stop cancels the source and awaits the
    /// task.
    /// </summary>
    private Task _pruneTask;
    private CancellationTokenSource _pruneCts;

    #endregion PRIVATE FIELDS
  }
}
