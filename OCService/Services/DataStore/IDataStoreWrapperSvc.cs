/*
 * Declares a task-based contract that takes remoting item or DTO types and returns DTOs instead of
 * entities. It is grouped by VideoXpert, region, camera and counter, threshold, occupancy log and
 * bulk deletion. Several add/update methods are overloaded for an item or a DTO. Most calls are
 * scoped by a region Guid, and deletions report their result as a bool.
 */
using System;
using System.Collections.Generic;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCService.Services.DataStore.Types.Entities;
using OCCommon.Services.Remoting.Types.Dto;
using System.Threading.Tasks;

namespace OCService.Services.DataStore
{
    public interface IDataStoreWrapperSvc
    {
        // VideoXpert Item
        Task<VideoXpertDto> AddUpdateVideoXpert(VideoXpertItem videoXpertItem);
        Task<VideoXpertDto> AddUpdateVideoXpert(VideoXpertDto videoXpertDto);
        Task<VideoXpertDto> GetVideoXpert();

        // Region Item
        Task<RegionDto> AddUpdateRegion(RegionItem regionItem);
        Task<RegionDto> AddUpdateRegion(RegionDto regionDto);
        Task<IEnumerable<RegionDto>> GetRegions();

        // Camera and Counter Items
        Task<bool> AddUpdateCounters(Guid regionId, CameraItem cameraItem, IEnumerable<CounterItem> counterItems, bool isIn);
        Task<bool> DeleteCamera(Guid cameraId);

        // Counter items.
        Task<IEnumerable<CounterDto>> GetCounters(Guid regionId);
        /// <summary>
        /// Selects counters by the isIn flag while excluding those tied to exceptRegionId.
        /// </summary>
        Task<IEnumerable<CounterDto>> GetCounters(bool isIn, Guid exceptRegionId);
        Task<bool> DeleteCounter(Guid counterId);
        Task<bool> DeleteCounters(Guid regionId, bool isIn);

        // Threshold Items
        Task<ThresholdDto> AddUpdateThreshold(Guid regionId, ThresholdItem thresholdItem, bool isOver);
        Task<IEnumerable<ThresholdDto>> AddUpdateThresholds(Guid regionId, IEnumerable<ThresholdDto> thresholdDtos);
        Task<IEnumerable<ThresholdDto>> GetThresholds(Guid regionId);
        Task<bool> DeleteThreshold(Guid thresholdId);
        Task<bool> DeleteThresholds(Guid regionId);

        // Log Item(s)
        Task<OccupancyLogDto> AddUpdateOccupancyLog(Guid regionId, OccupancyLogItem logItem);
        Task<OccupancyLogDto> GetOccupancyLog(Guid regionId);

        // deletion
        Task<bool> DeleteRegion(Guid regionId);
        Task<bool> DeleteAllData();
    }
}
