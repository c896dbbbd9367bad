using System;
using System.Collections.Generic;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;

namespace OCCommon.Services.Remoting.Types
{
    // IServiceActions defines the actions that can be called from outside
    // the machine via hooks into the web service objects. These act in the
    // same way that the web service layer does with these functions.
    public interface IServiceActions
    {
        /// <summary>
        /// These members are reached from clients through the remoting proxy, so every argument and
        /// result crosses a process boundary.
        /// </summary>
        event EventHandler TestEvent;

        /// <summary>Adds and updates counters from Tasks. Returns false if there is an exception.</summary>
        bool AddUpdateCounters(Guid regionId, CameraItem cameraItem, IEnumerable<CounterItem> counterItems, bool isIn);

        OccupancyLogDto AddUpdateOccupancyLog(Guid regionId, OccupancyLogItem logItem);

        /// <summary>Adds, updates or replaces regions and throws exceptions.</summary>
        RegionDto AddUpdateRegion(RegionItem regionItem);

        /// <summary>Adds, updates or replaces regions and throws exceptions.</summary>
        RegionDto AddUpdateRegion(RegionDto regionDto);

        ThresholdDto AddUpdateThreshold(Guid regionId, ThresholdItem thresholdItem, bool isOver);

        IEnumerable<ThresholdDto> AddUpdateThresholds(Guid regionId, IEnumerable<ThresholdDto> thresholdDtos);
        VideoXpertDto AddUpdateVideoXpert(VideoXpertItem videoXpertItem);

        VideoXpertDto AddUpdateVideoXpert(VideoXpertDto videoXpertDto);

        /// <summary>
        /// Login checks credentials here first and calls IsVxCompatible only when this returns
        /// true.
        /// </summary>
        bool CanLogin(VideoXpertItem videoXpertItem);

        bool DeleteAllData();

        /// <summary>Delete entry in the database.</summary>
        bool DeleteCamera(Guid cameraId);

        /// <summary>Delete entry in the database.</summary>
        bool DeleteCounter(Guid counterId);

        /// <summary>Delete entry in the database.</summary>
        bool DeleteCounters(Guid regionId, bool isIn);

        /// <summary>Delete entry in the database.</summary>
        bool DeleteRegion(Guid regionId);

        /// <summary>Delete entry in the database.</summary>
        bool DeleteThreshold(Guid thresholdId);

        /// <summary>Delete entry in the database.</summary>
        bool DeleteThresholds(Guid regionId);

        /// <summary>Returns all the camera analytic associations.</summary>
        IEnumerable<CameraAssociation> GetCameraAssociations();

        /// <summary>Gets all the counters and throws exceptions.</summary>
        /// <param name="regionId">The region identifier.</param>
        IEnumerable<CounterDto> GetCounters(Guid regionId);

        /// <summary>Gets all the counters and throws exceptions.</summary>
        /// <param name="isIn">The is in.</param>
        /// <param name="exceptRegionId">Ignores counters in this region.</param>
        IEnumerable<CounterDto> GetCounters(bool isIn, Guid exceptRegionId);

        OccupancyLogDto GetOccupancyLog(Guid regionId);

        /// <summary>Gets all the regions and throws exceptions.</summary>
        IEnumerable<RegionDto> GetRegions();

        IEnumerable<ThresholdDto> GetThresholds(Guid regionId);

        /// <summary>
        /// Callers treat null as no stored VideoXpert and keep their defaults.
        /// </summary>
        VideoXpertDto GetVideoXpert();

        /// <summary>The VideoXpert the service works with.</summary>
        VideoXpertItem LastWorkingVxItem { get; }

        ushort GetWebAppPort();

        /// <summary>
        /// ClientGetObject calls this on each new connection before handing the object out, so it
        /// is the first call to reach the service.
        /// </summary>
        void Init();

        /// <summary>
        /// Its result decides whether login shows the version message after the credentials were
        /// accepted.
        /// </summary>
        bool IsVxCompatible(VideoXpertItem videoXpertItem);

        bool Ping();

        void Restart();

        bool SaveImage(Guid regionId, bool isOver, string imagePath);
    }
}
