/*
 * Reads and writes cameras, counters, regions, occupancy logs, thresholds and the VideoXpert
 * record. Each method maps incoming items or DTOs to entities through _mapper.Mapper, queries or
 * saves through _dataStore, and maps the results back to DTOs. Most methods catch any exception,
 * log it and return false, null or an empty list, so callers learn of failure from the return
 * value. Counters link to regions through enrollments and are filtered by a direction string of
 * "in" or "out"; thresholds carry "over" or "under". Several deletes pass true as SaveEntity's
 * second argument and count a non-null return as success.
 */
namespace OCService.Services.DataStore
{
    using AutoMapper;
    using NLog;
    using OCCommon.Services.Remoting.Types.Dto;
    using OCCommon.Services.Remoting.Types.ServiceActionTypes;
    using OCCommon.Services.VxSdk;
    using OCCommon.Services.VxSdk.Types;
    using global::OCService.Services.DataStore.Types.Entities;
    using global::OCService.Services.Mapper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    internal class DataStoreWrapperSvc : IDataStoreWrapperSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly IDataStoreSvc _dataStore;
        private readonly IMapperSvc _mapper;
        /// <summary>
        /// Only AddUpdateVideoXpert uses this, to log the SDK out and back in after the first
        /// VideoXpert record is saved.
        /// </summary>
        private readonly IVxSdkSvc _vxSdk;

        public DataStoreWrapperSvc(IDataStoreSvc dataStore, IMapperSvc mapper, IVxSdkSvc vxSdk)
        {
            _dataStore = dataStore;
            _mapper = mapper;
            _vxSdk = vxSdk;
        }

        /// <summary>
        /// Makes sure the camera is stored, creates counters for analytic IDs not yet stored for
        /// that camera and direction, and connects to the region each matching counter not already
        /// enrolled there. Returns true only if at least one counter was connected and every
        /// connection succeeded. When all given counters are already enrolled in the region, it
        /// returns false even though nothing failed.
        /// </summary>
        public async Task<bool> AddUpdateCounters(Guid regionId, CameraItem cameraItem, IEnumerable<CounterItem> counterItems, bool isIn)
        {
            bool success = false;

            try
            {
                string direction = isIn ? "in" : "out";
                // The camera is matched by VxDeviceId. The same predicate is reused for the
                // read-back after a save.
                Expression<Func<CameraEntity, bool>> cameraPredicate = c => c.VxDeviceId == cameraItem.VxDeviceId;
                IEnumerable<CameraEntity> cameraEntities = await _dataStore.GetCameras(cameraPredicate);

                if (cameraEntities == null || !cameraEntities.Any())
                {
                    CameraEntity newCameraEntity = _mapper.Mapper.Map<CameraEntity>(cameraItem);

                    newCameraEntity = await _dataStore.SaveEntity(newCameraEntity);

                    if (newCameraEntity == null)
                    {
                        Log.Warn("Attempted to add a camera to the db but failed");
                        return success;
                    }

                    // The camera is read back through the predicate instead of taking the save
                    // result, so the steps below use the entity as the store returns it, including
                    // its Id.
                    cameraEntities = await _dataStore.GetCameras(cameraPredicate);

                    if (cameraEntities == null || !cameraEntities.Any())
                    {
                        Log.Warn("Attempted to get a camera to the db but failed");
                        return success;
                    }
                }

                // If several cameras share the VxDeviceId, only the first is used.
                CameraEntity cameraEntity = cameraEntities.First();

                // These are the counters already enrolled in this region for this camera and
                // direction. They are left out at the connect step.
                Expression<Func<CounterEnrollmentsEntity, bool>> enrolledPredicate = ce => ce.Region.Id.Value == regionId
                    && ce.Counter.CameraFk.Value == cameraEntity.Id.Value && ce.Counter.Direction == direction;
                IEnumerable<CounterEntity> enrolledCounters = await _dataStore.GetEnrolledCounters(enrolledPredicate);

                IEnumerable<string> analyticIds = counterItems.Select(c => c.AnalyticId);
                // This query has no region condition, so it finds stored counters for this camera
                // and direction whose AnalyticId is in the input. A counter already enrolled in
                // another region is reused instead of being created again.
                enrolledPredicate = ce => ce.Counter.Camera.Id.Value == cameraEntity.Id.Value && ce.Counter.Direction == direction
                    && analyticIds.Contains(ce.Counter.AnalyticId);
                IEnumerable<CounterEntity> existingCounters = await _dataStore.GetEnrolledCounters(enrolledPredicate);

                // Only input items with no stored counter of the same AnalyticId are mapped and
                // saved. Example: input A and B with A already stored gives one new counter, B.
                IEnumerable<CounterItem> newCounterItems = counterItems.Where(c => !existingCounters.Any(ec => c.AnalyticId == ec.AnalyticId));

                List<CounterEntity> newCounterEntities = new List<CounterEntity>();
                foreach (CounterItem counterItem in newCounterItems)
                {
                    // AfterMap runs after the mapper has filled the other fields, so the camera Id
                    // and the direction set here replace whatever the mapping produced.
                    CounterEntity newCounterEntity = _mapper.Mapper.Map<CounterEntity>(counterItem, opt => opt.AfterMap((o, e) =>
                    {
                        e.CameraFk = cameraEntity.Id;
                        e.Direction = direction;
                    }));

                    newCounterEntities.Add(newCounterEntity);
                }

                // All new counters are saved in one call. The list is empty when every analytic ID
                // already had a counter.
                IEnumerable<CounterEntity> newSavedCounterEntities = await _dataStore.SaveEntities(newCounterEntities);

                IEnumerable<CounterEntity> combinedCounters = existingCounters.Concat(newSavedCounterEntities);
                // This drops counters whose Id is already enrolled in this region. Continuing the
                // example: if A is enrolled here, only B is connected; if A is enrolled only
                // elsewhere, both A and B are connected.
                combinedCounters = combinedCounters.Where(c => !enrolledCounters.Any(ec => c.Id.Value == ec.Id.Value));
                // A failed connection is logged and remembered, but the loop goes on, so the
                // remaining counters are still connected.
                bool allEnrolled = true;
                foreach (CounterEntity counterEntity in combinedCounters)
                {
                    success = await _dataStore.ConnectCounter(regionId, counterEntity.Id.Value);

                    if (!success)
                    {
                        Log.Warn("Able to save the counter, but couln't enroll it with the region");
                        allEnrolled = false;
                    }
                }

                // Inside the loop, success holds only the last ConnectCounter result. This line
                // replaces it with the overall result.
                success = allEnrolled && combinedCounters.Any();
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while AddUpdateCounters");
            }

            return success;
        }

        /// <summary>
        /// The log item is mapped, its RegionFk is set to regionId in AfterMap, and it is saved.
        /// The stored log comes back as a DTO, or null if anything throws.
        /// </summary>
        public async Task<OccupancyLogDto> AddUpdateOccupancyLog(Guid regionId, OccupancyLogItem logItem)
        {
            OccupancyLogDto occupancyLogDto = null;

            try
            {
                OccupancyLogEntity occupancyLogEntity = _mapper.Mapper.Map<OccupancyLogEntity>(logItem, opt => opt.AfterMap((o, ol) =>
                {
                    ol.RegionFk = regionId;
                }));

                occupancyLogEntity = await _dataStore.SaveEntity(occupancyLogEntity);
                occupancyLogDto = _mapper.Mapper.Map<OccupancyLogDto>(occupancyLogEntity);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while AddUpdateOccupancyLog");
            }

            return occupancyLogDto;
        }

        /// <summary>
        /// The mapping here runs outside any try block, so an exception from it reaches the caller.
        /// The overload below does the save.
        /// </summary>
        public async Task<RegionDto> AddUpdateRegion(RegionItem regionItem)
        {
            RegionDto regionDto = _mapper.Mapper.Map<RegionDto>(regionItem);

            return await AddUpdateRegion(regionDto);
        }

        /// <summary>
        /// Returns the region as SaveEntity returned it, mapped back to a DTO, or null on an
        /// exception.
        /// </summary>
        public async Task<RegionDto> AddUpdateRegion(RegionDto regionDto)
        {
            RegionDto resultDto = null;

            try
            {
                RegionEntity regionEntity = _mapper.Mapper.Map<RegionEntity>(regionDto);

                regionEntity = await _dataStore.SaveEntity(regionEntity);
                resultDto = _mapper.Mapper.Map<RegionDto>(regionEntity);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while AddUpdateRegion");
            }

            return resultDto;
        }

        /// <summary>
        /// Direction is set after mapping, then the batch method does the work. FirstOrDefault
        /// gives null when the batch returns nothing, as it does after an exception. The mapping
        /// above runs outside any try block.
        /// </summary>
        public async Task<ThresholdDto> AddUpdateThreshold(Guid regionId, ThresholdItem thresholdItem, bool isOver)
        {
            ThresholdDto thresholdDto = _mapper.Mapper.Map<ThresholdDto>(thresholdItem);
            thresholdDto.Direction = isOver ? "over" : "under";
            return (await AddUpdateThresholds(regionId, new List<ThresholdDto> { thresholdDto })).FirstOrDefault();
        }

        public async Task<IEnumerable<ThresholdDto>> AddUpdateThresholds(Guid regionId, IEnumerable<ThresholdDto> thresholdDtos)
        {
            List<ThresholdDto> thresholds = new List<ThresholdDto>();
            // Null or empty input returns an empty list without touching the store.
            if (thresholdDtos == null || !thresholdDtos.Any())
            {
                return thresholds;
            }

            try
            {
                // AfterMap runs once for the whole mapped collection, so the loop sets RegionFk to
                // regionId on every entity, overriding any region the DTOs carried.
                IEnumerable<ThresholdEntity> thresholdEntities = _mapper.Mapper.Map<IEnumerable<ThresholdEntity>>(thresholdDtos, opt => opt.AfterMap((o, ts) =>
                {
                    foreach (var thresholdEntity in ts)
                    {
                        thresholdEntity.RegionFk = regionId;
                    }                    
                }));

                IEnumerable<ThresholdEntity> resultEntities = await _dataStore.SaveEntities(thresholdEntities);
                // Results are added only after the save returns, so an exception leaves the list
                // empty.
                thresholds.AddRange(_mapper.Mapper.Map<IEnumerable<ThresholdDto>>(resultEntities));
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while AddUpdateThresholds");
            }

            return thresholds;
        }

        public async Task<VideoXpertDto> AddUpdateVideoXpert(VideoXpertItem videoXpertItem)
        {
            VideoXpertDto videoXpertDto = _mapper.Mapper.Map<VideoXpertDto>(videoXpertItem);

            return await AddUpdateVideoXpert(videoXpertDto);
        }

        /// <summary>
        /// If a record already exists, its Id is copied onto the new entity, so SaveEntity receives
        /// the existing Id rather than the one from the DTO.
        /// </summary>
        public async Task<VideoXpertDto> AddUpdateVideoXpert(VideoXpertDto videoXpertDto)
        {
            VideoXpertDto resultDto = null;

            try
            {
                VideoXpertEntity newEntity = _mapper.Mapper.Map<VideoXpertEntity>(videoXpertDto);
                VideoXpertEntity existingEntity = await _dataStore.GetVideoXpert();

                if (existingEntity != null)
                {
                    newEntity.Id = existingEntity.Id;
                }

                newEntity = await _dataStore.SaveEntity(newEntity);

                // The SDK session is reset only when no record existed before and the save
                // returned non-null. Updating an existing record leaves the current session alone.
                if (newEntity != null && existingEntity == null)
                {
                    // We have a new videoxpert, disconnect the old (should work either way)
                    var vxInfo = new VxInfo
                    {
                        Host = videoXpertDto.Host,
                        Port = (ushort)videoXpertDto.Port,
                        Username = videoXpertDto.Username,
                        Password = videoXpertDto.Password,
                    };

                    // Logout comes before Login, so the new session is opened with the host, port
                    // and credentials just saved.
                    await _vxSdk.Logout();
                    await _vxSdk.Login(vxInfo);
                }

                resultDto = _mapper.Mapper.Map<VideoXpertDto>(newEntity);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while AddUpdateVideoXpert");
            }

            return resultDto;
        }

        /// <summary>
        /// The camera is looked up by Id, and the first match goes to SaveEntity with true. Returns
        /// true only if that call gives back non-null, and false when no camera matches.
        /// </summary>
        public async Task<bool> DeleteCamera(Guid cameraId)
        {
            bool success = false;

            try
            {
                Expression<Func<CameraEntity, bool>> predicate = c => c.Id.Value == cameraId;
                IEnumerable<CameraEntity> entities = await _dataStore.GetCameras(predicate);

                if (entities != null && entities.Any())
                {
                    CameraEntity entity = entities.First();
                    entity = await _dataStore.SaveEntity(entity, true);
                    success = entity != null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteCamera");
            }

            return success;
        }

        /// <summary>
        /// The counter is found through its enrollments, so a counter enrolled in no region is not
        /// found and the method returns false.
        /// </summary>
        public async Task<bool> DeleteCounter(Guid counterId)
        {
            bool success = false;

            try
            {
                Expression<Func<CounterEnrollmentsEntity, bool>> predicate = ce => ce.Counter.Id.Value == counterId;
                IEnumerable<CounterEntity> entities = await _dataStore.GetEnrolledCounters(predicate);

                if (entities != null && entities.Any())
                {
                    CounterEntity entity = entities.First();
                    entity = await _dataStore.SaveEntity(entity, true);
                    success = entity != null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteCounter");
            }

            return success;
        }

        /// <summary>
        /// For each counter of this direction enrolled in the region: disconnect it, then run the
        /// counter and camera cleanup. Returns true only if at least one counter was found and
        /// every disconnect succeeded.
        /// </summary>
        public async Task<bool> DeleteCounters(Guid regionId, bool isIn)
        {
            bool success = false;

            try
            {
                string direction = isIn ? "in" : "out";
                Expression<Func<CounterEnrollmentsEntity, bool>> predicate = ce => ce.Region.Id.Value == regionId
                    && ce.Counter.Direction == direction;
                IEnumerable<CounterEntity> entities = await _dataStore.GetEnrolledCounters(predicate);

                bool allDisconnected = true;
                if (entities != null)
                {
                    foreach (CounterEntity entity in entities)
                    {
                        // With &=, one failed disconnect makes the result false, but the loop
                        // still handles the remaining counters.
                        allDisconnected &= await _dataStore.DisconnectCounter(regionId, entity.Id.Value);

                        // Cleanup old counters that are no longer enrolled in anything else
                        await _dataStore.DeleteIfNotEnrolled(entity.Id.Value);
                        // Cleanup old cameras that are no longer enrolled in anything else
                        await _dataStore.DeleteIfOrphaned(entity.CameraFk.Value);
                    }
                }

                // Returns false when the region had no counters of this direction, even though
                // nothing failed.
                success = allDisconnected && (entities?.Any() ?? false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteCounters");
            }

            return success;
        }

        /// <summary>
        /// The region is fetched first, and a missing region returns false. Its enrolled counters
        /// are read, the region goes to SaveEntity with true, and then each counter and its camera
        /// go through the cleanup calls.
        /// </summary>
        public async Task<bool> DeleteRegion(Guid regionId)
        {
            bool success = false;

            try
            {
                RegionEntity regionEntity = await _dataStore.GetRegion(regionId);

                if (regionEntity != null)
                {
                    Expression<Func<CounterEnrollmentsEntity, bool>> predicate = ce => ce.Region.Id.Value == regionId;
                    // Enrolled counters are read before the region is passed to SaveEntity, so the
                    // cleanup list does not depend on what the store holds after that call.
                    IEnumerable<CounterEntity> counterEntities = await _dataStore.GetEnrolledCounters(predicate);

                    regionEntity = await _dataStore.SaveEntity(regionEntity, true);

                    if (counterEntities != null)
                    {
                        foreach (CounterEntity counterEntity in counterEntities)
                        {
                            // Cleanup old counters that are no longer enrolled in anything else
                            await _dataStore.DeleteIfNotEnrolled(counterEntity.Id.Value);
                            // Cleanup old cameras that are no longer enrolled in anything else
                            await _dataStore.DeleteIfOrphaned(counterEntity.CameraFk.Value);
                        }
                    }

                    // Success depends only on the region save. The results of the cleanup calls
                    // are not checked.
                    success = regionEntity != null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteRegion");
            }

            return success;
        }

        public async Task<bool> DeleteThreshold(Guid thresholdId)
        {
            bool success = false;

            try
            {
                // Every threshold matching the Id is handled. Success needs at least one match and
                // a non-null SaveEntity result for each one.
                Expression<Func<ThresholdEntity, bool>> predicate = t => t.Id == thresholdId;

                IEnumerable<ThresholdEntity> entities = await _dataStore.GetThresholds(predicate);

                bool allDeleted = true;
                if (entities != null && entities.Any())
                {
                    foreach (ThresholdEntity entity in entities)
                    {
                        allDeleted &= await _dataStore.SaveEntity(entity, true) != null;
                    }
                }

                success = allDeleted && entities != null && entities.Any();
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteThreshold");
            }

            return success;
        }

        public async Task<bool> DeleteThresholds(Guid regionId)
        {
            bool success = false;

            try
            {
                // Same rule as DeleteThreshold, applied to all thresholds of the region. A region
                // with no thresholds returns false.
                Expression<Func<ThresholdEntity, bool>> predicate = t => t.Region.Id.Value == regionId;

                IEnumerable<ThresholdEntity> entities = await _dataStore.GetThresholds(predicate);

                bool allDeleted = true;
                if (entities != null && entities.Any())
                {
                    foreach (ThresholdEntity entity in entities)
                    {
                        allDeleted &= await _dataStore.SaveEntity(entity, true) != null;
                    }
                }

                success = allDeleted && entities != null && entities.Any();
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteThresholds");
            }

            return success;
        }

        public async Task<IEnumerable<CounterDto>> GetCounters(Guid regionId)
        {
            List<CounterDto> counters = new List<CounterDto>();

            try
            {
                Expression<Func<CounterEnrollmentsEntity, bool>> predicate = ce => ce.Region.Id.Value == regionId;
                IEnumerable<CounterEntity> entities = await _dataStore.GetEnrolledCounters(predicate);
                counters.AddRange(_mapper.Mapper.Map<IEnumerable<CounterDto>>(entities));
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetCounters");
            }

            return counters;
        }

        /// <summary>
        /// Returns counters of the given direction enrolled in any region other than
        /// exceptRegionId. Returns an empty list on an exception.
        /// </summary>
        public async Task<IEnumerable<CounterDto>> GetCounters(bool isIn, Guid exceptRegionId)
        {
            List<CounterDto> counters = new List<CounterDto>();

            try
            {
                string direction = isIn ? "in" : "out";
                Expression<Func<CounterEnrollmentsEntity, bool>> predicate = ce => ce.RegionFk.Value != exceptRegionId
                    && ce.Counter.Direction == direction;
                IEnumerable<CounterEntity> entities = await _dataStore.GetEnrolledCounters(predicate);
                counters.AddRange(_mapper.Mapper.Map<IEnumerable<CounterDto>>(entities));
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetCounters");
            }

            return counters;
        }

        public async Task<OccupancyLogDto> GetOccupancyLog(Guid regionId)
        {
            OccupancyLogDto result = null;

            try
            {
                // The mapped log for the region, or null if the store call or mapping throws.
                OccupancyLogEntity logEntity = await _dataStore.GetOccupancyLog(regionId);
                result = _mapper.Mapper.Map<OccupancyLogDto>(logEntity);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetOccupancyLog");
            }

            return result;
        }

        public async Task<IEnumerable<RegionDto>> GetRegions()
        {
            List<RegionDto> regions = new List<RegionDto>();

            try
            {
                IEnumerable<RegionEntity> entities = await _dataStore.GetAllRegions();
                regions.AddRange(_mapper.Mapper.Map<IEnumerable<RegionDto>>(entities));
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetRegions");
            }

            return regions;
        }

        public async Task<IEnumerable<ThresholdDto>> GetThresholds(Guid regionId)
        {
            List<ThresholdDto> thresholdDtos = new List<ThresholdDto>();

            try
            {
                Expression<Func<ThresholdEntity, bool>> predicate = t => t.Region.Id == regionId;
                IEnumerable<ThresholdEntity> entities = await _dataStore.GetThresholds(predicate);
                thresholdDtos.AddRange(_mapper.Mapper.Map<IEnumerable<ThresholdDto>>(entities));
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetThresholds");
            }

            return thresholdDtos;
        }

        public async Task<VideoXpertDto> GetVideoXpert()
        {
            VideoXpertDto result = null;

            try
            {
                VideoXpertEntity videoXpertEntity = await _dataStore.GetVideoXpert();
                result = _mapper.Mapper.Map<VideoXpertDto>(videoXpertEntity);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetVideoXpert");
            }

            return result;
        }

        /// <summary>
        /// Delegates to the store and returns false if the call throws.
        /// </summary>
        public async Task<bool> DeleteAllData()
        {
            bool success = false;

            try
            {
                success = await _dataStore.DeleteAllData();
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteAllData");
            }

            return success;
        }
    }
}
