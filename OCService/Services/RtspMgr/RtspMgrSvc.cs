/*
 * Turns counted line crossings from several cameras into occupancy log entries and threshold
 * events. Cameras can only be added while stopped. Start subscribes to each camera's MetaReceived
 * and starts it. Stop unsubscribes, stops each camera and then discards all cameras and region
 * state, so cameras must be added again before the next Start. For each crossing, OnMetaReceived
 * locks the crossing's region, reads the latest occupancy log, computes the new occupancy and
 * in/out totals, and saves them. It then raises threshold events without awaiting them. Region
 * state is keyed by region id, so every camera enrolled in the same region shares one lock.
 */
using NLog;
using Prism.Mvvm;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Rtsp;
using OCCommon.Services.ServiceFactory;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Types;
using OCService.Services.DataStore;
using OCService.Services.DataStore.Types.Entities;
using OCService.Services.Mapper;
using OCService.Services.RtspMgr.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Services.VxSdk;
using OCCommon.Services.VxSdk.Types;

namespace OCService.Services.RtspMgr
{
    internal class RtspMgrSvc : IRtspMgrSvc
    {
        private static readonly Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private readonly IServiceFactorySvc _serviceFactory;
        private readonly IDataStoreSvc _dataStore;
        private readonly IMapperSvc _mapper;
        private readonly IVxSdkSvc _vxsdk;

        /// <summary>
        /// Cameras to run. AddCamera fills this only while stopped, and Stop empties it.
        /// </summary>
        private List<CameraModel> _cameras;
        /// <summary>
        /// Per-region lock and last locked-log time, keyed by region id. An entry is created the
        /// first time a region sees a crossing, and all entries are dropped by Stop.
        /// </summary>
        private ConcurrentDictionary<Guid, RegionState> _regionStates;

        #region Properties

        public bool IsStarted { get; private set; }
        #endregion

        #region Methods

        public RtspMgrSvc(IServiceFactorySvc serviceFactory, IDataStoreSvc dataStore, IMapperSvc mapper, IVxSdkSvc vxsdk)
        {
            _serviceFactory = serviceFactory;
            _dataStore = dataStore;
            _mapper = mapper;
            _vxsdk = vxsdk;
            _cameras = new List<CameraModel>();
            _regionStates = new ConcurrentDictionary<Guid, RegionState>();
        }

        /// <summary>
        /// The handler is attached before each camera starts so that no crossings raised during
        /// start-up are missed. Cameras are started one after another.
        /// </summary>
        public async Task Start()
        {
            if (IsStarted)
            {
                Log.Info("Attempted to Start, already started");
                return;
            }

            foreach (var camera in _cameras)
            {
                camera.MetaReceived += OnMetaReceived;
                await camera.Start();
            }

            IsStarted = true;
        }

        public async Task Stop()
        {
            if (!IsStarted)
            {
                Log.Info("Attempted to Stop, already stopped");
                return;
            }

            foreach (var camera in _cameras)
            {
                camera.MetaReceived -= OnMetaReceived;
                await camera.Stop();
            }

            // Clearing the list means a restarted service has no cameras until AddCamera is called
            // again.
            _cameras.Clear();
            _regionStates.Clear();
            IsStarted = false;
        }

        public void AddCamera(CameraModelData cameraData)
        {
            if (IsStarted)
            {
                Log.Info("Attempted to AddCamera, already started");
                return;
            }

            // Each camera gets the IRtspSvc that the factory resolves at the time it is added.
            var rtsp = _serviceFactory.Resolve<IRtspSvc>();

            _cameras.Add(new CameraModel(rtsp, cameraData));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs on the calling camera's queue loop. Crossings with a delta of zero or less carry
        /// nothing to count and are dropped.
        /// </summary>
        private void OnMetaReceived(object sender, CameraLineData lineData)
        {
            if (lineData.Delta <= 0)
            {
                Log.Debug($"Delta is {lineData.Delta}");
                return;
            }
            var regionState = _regionStates.GetOrAdd(lineData.Enrollment.Region.Id!.Value, r => new RegionState());
            // Blocks on the region's lock so that read, compute and save of the log happen as one
            // step per region. Without it, two cameras on the same region could read the same
            // latest log and one count would be lost.
            using (TaskExtensions.RunSync<Locker>(regionState.Locker.Lock))
            {
                var latestLog = TaskExtensions.RunSync<Guid, OccupancyLogEntity>(_dataStore.GetOccupancyLog, lineData.Enrollment.Region.Id!.Value);
                // With no latest log there is no base to add to, so the crossing is dropped and
                // nothing is saved.
                if (latestLog == null)
                {
                    Log.Debug("Attempt to get the latest log failed");
                    return;
                }

                var now = DateTime.Now;
                var oneMinuteLater = regionState.LastLockedLog.AddMinutes(1);
                // Marks at most one log per region per minute as locked. The first crossing of a
                // region is always marked because LastLockedLog starts at MinValue. Example: if
                // the last mark was 30 s ago, the flag is false and the time is kept; at 60 s or
                // more, it is true and the time moves to now.
                var shouldWriteLockedLog = now >= oneMinuteLater;
                if (shouldWriteLockedLog)
                {
                    regionState.LastLockedLog = now;
                }

                // Occupancy never goes below zero, and each total only grows in its own direction.
                // Example: occupancy 3, TotalIn 10, TotalOut 7 and an out delta of 5 give
                // occupancy 0, TotalIn 10 and TotalOut 12.
                var newOccupancy = lineData.IsIn
                    ? latestLog.Occupancy + lineData.Delta
                    : Math.Max(0, latestLog.Occupancy - lineData.Delta);
                var newTotalIn = lineData.IsIn ? latestLog.TotalIn + lineData.Delta : latestLog.TotalIn;
                var newTotalOut = lineData.IsIn ? latestLog.TotalOut : latestLog.TotalOut + lineData.Delta;

                // Saved synchronously inside the lock so that the next crossing for this region
                // reads this entry as the latest log.
                AddOccupancyLog(lineData.Enrollment.Region.Id.Value,
                        new OccupancyLogItem(newOccupancy, newTotalIn, newTotalOut, shouldWriteLockedLog))
                    .RunSync();

                // Compares the occupancy before and after this crossing. The task is not awaited,
                // so the lock is released without waiting for event injection, whose errors are
                // logged inside EmitThresholds.
                EmitThresholds(lineData, latestLog.Occupancy, newOccupancy).RunAsync();
            }
        }

        /// <summary>
        /// Maps the item to an entity, then sets RegionFk after mapping because the item carries no
        /// region. A null save result and any exception are both logged and swallowed, so the
        /// crossing handler always continues.
        /// </summary>
        private async Task AddOccupancyLog(Guid regionId, OccupancyLogItem occupancyItem)
        {
            try
            {
                var entity = _mapper.Mapper.Map<OccupancyLogEntity>(occupancyItem, opt => {
                    opt.AfterMap((o, ol) => { ol.RegionFk = regionId; });
                });
                entity = await _dataStore.SaveEntity(entity);
                if (entity == null)
                {
                    Log.Error("Failed to AddOccupancyLog");
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while AddOccupancyLog");
            }
        }

        /// <summary>
        /// A threshold fires only on the crossing that passes it. An "over" threshold fires when
        /// occupancy goes from at or below the threshold to above it, and an "under" threshold
        /// fires when it goes from at or above to below. Example: an over threshold of 10 fires
        /// from 10 to 12, but not from 11 to 12.
        /// </summary>
        private async Task EmitThresholds(CameraLineData lineData, int prevOccupancy, int newOccupancy)
        {
            try
            {
                var thresholds = Enumerable.Empty<ThresholdDto>();
                if (lineData.IsIn)
                {
                    thresholds = lineData.Thresholds
                        .Where(t => t.Direction == "over")
                        .Where(t => prevOccupancy <= t.Threshold)
                        .Where(t => newOccupancy > t.Threshold);
                }
                else
                {
                    thresholds = lineData.Thresholds
                        .Where(t => t.Direction == "under")
                        .Where(t => prevOccupancy >= t.Threshold)
                        .Where(t => newOccupancy < t.Threshold);
                }

                // Injects one event per crossed threshold, in order. An exception stops the
                // remaining thresholds and is logged below.
                foreach (var t in thresholds)
                {
                    var situation = lineData.IsIn ? Const.OccupancyOverSituation : Const.OccupancyUnderSituation;
                    var vxNewEvent = new VxNewEvent
                    {
                        Time = DateTime.Now.ToUniversalTime(),
                        SituationType = situation,
                        GeneratorDeviceId = "OccupancyCounter",
                        SourceDeviceId = lineData.Enrollment.Counter.Camera.VxDeviceId
                    };
                    vxNewEvent.Properties.AddRange(new[]
                    {
                        new KeyValuePair<string, string>("threshold_name", t.Name),
                        new KeyValuePair<string, string>("region_name", t.Region.Name),
                        new KeyValuePair<string, string>("direction", t.Direction),
                        new KeyValuePair<string, string>("threshold", t.Threshold.ToString()),
                        new KeyValuePair<string, string>("occupancy", newOccupancy.ToString())
                    });
                    await _vxsdk.InjectEvent(vxNewEvent);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while EmitThresholds");
            }
        }

        #endregion
    }
}
