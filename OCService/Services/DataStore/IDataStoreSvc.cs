/*
 * Declares the asynchronous persistence contract. Start and Stop form the lifecycle, and the
 * outcome is exposed through IsStarted and Error. Reads accept optional expression-tree filters
 * that default to null. Writes go through generic save methods, which are restricted to entities
 * carrying a nullable Guid Id.
 */
using OCService.Services.DataStore.Types.Entities;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace OCService.Services.DataStore
{
    public interface IDataStoreSvc
    {
        bool IsStarted { get; }
        string Error { get; }
        Task Start();
        Task Stop();

        // region entity
        Task<VideoXpertEntity> GetVideoXpert();
        Task<RegionEntity> GetRegion(Guid regionId);
        Task<IEnumerable<RegionEntity>> GetAllRegions();
        /// <summary>
        /// The predicate filters enrollment records, not regions, so it decides which enrollments a
        /// region is reached through.
        /// </summary>
        Task<IEnumerable<RegionEntity>> GetEnrolledRegions(Expression<Func<CounterEnrollmentsEntity, bool>> predicate = null);

        // counter entity
        Task<IEnumerable<CameraEntity>> GetCameras(Expression<Func<CameraEntity, bool>> predicate = null);

        /// <summary>
        /// This is filtered through enrollment records too, so counters are selected via their
        /// enrollments.
        /// </summary>
        Task<IEnumerable<CounterEntity>> GetEnrolledCounters(Expression<Func<CounterEnrollmentsEntity, bool>> predicate = null);
        Task<IEnumerable<CounterEnrollmentsEntity>> GetCounterEnrollments(Expression<Func<CounterEnrollmentsEntity, bool>> predicate = null);

        // threshhold
        Task<IEnumerable<ThresholdEntity>> GetThresholds(Expression<Func<ThresholdEntity, bool>> predicate = null);
        /// <summary>
        /// The region and the start/end window are required; the predicate only narrows the logs
        /// further.
        /// </summary>
        Task<IEnumerable<OccupancyLogEntity>> GetOccupancyLogs(Guid regionId, DateTime start, DateTime end, Expression<Func<OccupancyLogEntity, bool>> predicate = null);
        Task<OccupancyLogEntity> GetOccupancyLog(Guid regionId);

        Task<bool> DeleteIfNotEnrolled(Guid counterId);
        Task<bool> DeleteIfOrphaned(Guid cameraId);
        /// <summary>
        /// One method covers both storing and removing an entity, chosen by the delete flag, which
        /// defaults to false.
        /// </summary>
        Task<T> SaveEntity<T>(T entity, bool delete = false) where T : IBaseEntity;
        Task<IEnumerable<T>> SaveEntities<T>(IEnumerable<T> entities, bool delete = false) where T : IBaseEntity;

        /// <summary>
        /// Connect and disconnect each take the region and counter ids together and report the
        /// result as a bool.
        /// </summary>
        Task<bool> ConnectCounter(Guid regionId, Guid counterId);
        Task<bool> DeleteAllData();
        Task<bool> DisconnectCounter(Guid regionId, Guid counterId);
    }
}
