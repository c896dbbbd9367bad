/*
 * Serves the remote operations exposed by the remoting server: configuration data, region images,
 * VideoXpert checks and restart requests. Most data operations forward to the data store wrapper
 * and block on its async result with RunSync, so callers receive plain values. Restart and
 * DeleteAllData raise RestartRequested and then wait on the data store's IsStarted flag, first for
 * it to go false and then true, so the call returns after the service has cycled. Region images
 * live in the HTML image directory, named by direction and region id, and files for deleted
 * regions are removed whenever a new image is saved.
 */
using NLog;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.Remoting.Types;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Services.VxSdk;
using OCCommon.Services.VxSdk.Types;
using OCService.Services.DataStore;
using OCService.Services.DataStore.Types.Entities;
using OCService.Services.WebServer;
using OCService.Services.WebServer.Types;
using Const = OCService.Services.WebServer.Types.Const;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace OCService.Services.ServiceMgr.Types
{
    /// <summary>
    /// Derives from MarshalByRefObject so remoting clients call this instance through a proxy
    /// instead of receiving a copy.
    /// </summary>
    internal class ServiceActionHandler: MarshalByRefObject, IServiceActions
    {
        #region Member Variables

        /// <summary>
        /// Matches any path containing a GUID in 8-4-4-4-12 hex form, with any text before or after
        /// it.
        /// </summary>
        private const string GuidPattern = @"^.*([0-9A-Fa-f]{8}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{12}).*$";
        private readonly IVxSdkSvc _vxSdk;
        private readonly IDataStoreSvc _dataStore;
        private readonly IDataStoreWrapperSvc _wrapper;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Event Interface
        public event EventHandler TestEvent;
        /// <summary>
        /// Raised by Restart and by a successful DeleteAllData; ServiceMgrSvc turns it into a
        /// restart.
        /// </summary>
        public event EventHandler RestartRequested;

        #endregion

        #region Construction

        public ServiceActionHandler(IVxSdkSvc vxSdk, IDataStoreSvc dataStore, IDataStoreWrapperSvc wrapper)
        {
            _vxSdk = vxSdk;
            _dataStore = dataStore;
            _wrapper = wrapper;
        }
        #endregion

        # region IServiceActions interface

        /// <summary>
        /// Start and Stop have no work of their own and complete immediately.
        /// </summary>
        public Task Start()
        {
            return Task.CompletedTask;
        }
        public Task Stop()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returning null gives the remoting object an unlimited lease, so its proxy does not
        /// expire while clients are idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Deletes image files that contain a GUID not matching any current region id. Files
        /// without a GUID are kept.
        /// </summary>
        private void RemoveUnusedImages()
        {
            string[] files = Directory.GetFiles(Const.HtmlImageDir);
            IEnumerable<RegionDto> regionDtos = GetRegions();
            for(int i = 0; i < files.Length; ++i)
            {
                string file = files[i];
                if (Regex.IsMatch(file, GuidPattern))
                {
                    // For example, "over-<id>.png" is deleted once region <id> is no longer among
                    // the regions returned by GetRegions.
                    if (!regionDtos.Any(dto => file.Contains(dto.Id.Value.ToString())))
                    {
                        File.Delete(file);
                    }
                }
            }
        }
        /// <summary>
        /// Finds the file named "over-&lt;regionId&gt;" or "under-&lt;regionId&gt;" with any
        /// extension, or returns null when there is none.
        /// </summary>
        public static string GetImagePath(Guid regionId, bool isOver)
        {
            return Directory.GetFiles(Const.HtmlImageDir, $"{(isOver ? "over" : "under")}-{regionId}*").FirstOrDefault();
        }
        /// <summary>
        /// Returns false when imagePath does not exist or when any step throws; the exception is
        /// logged, not rethrown.
        /// </summary>
        public bool SaveImage(Guid regionId, bool isOver, string imagePath)
        {
            bool result = false;

            try
            {
                RemoveUnusedImages();

                if (File.Exists(imagePath))
                {
                    // The old image is deleted first because its extension may differ. Without
                    // this, saving a .png over an existing .jpg would leave two files that both
                    // match GetImagePath's pattern.
                    string existingImagePath = GetImagePath(regionId, isOver);
                    if (existingImagePath.IsValid())
                    {
                        File.Delete(existingImagePath);
                    }

                    // Copies the image to "over-<regionId><ext>" or "under-<regionId><ext>",
                    // keeping the source extension and overwriting a same-named file.
                    File.Copy(imagePath, Path.Combine(Const.HtmlImageDir, $"{(isOver ? "over" : "under")}-{regionId}{Path.GetExtension(imagePath)}"), true);
                    result = true;
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Threw while SaveImage");
            }

            return result;
        }

        public ushort GetWebAppPort()
        {
            return Properties.Settings.Default.WebAppPort;
        }
        /// <summary>
        /// Blocks the remote caller on WaitForTruth, with a 30-second limit, until the data store
        /// reports that it has started.
        /// </summary>
        public void Init()
        {
            TaskExtensions.RunSync<Func<bool>, TimeSpan, bool>(TaskExtensions.WaitForTruth, () => _dataStore.IsStarted, TimeSpan.FromSeconds(30));
        }
        public bool Ping()
        {
            EventExtensions.InvokeOrRemove(ref TestEvent);
            return true;
        }
        /// <summary>
        /// Raises the request and then waits, with a 30-second limit for each phase, first for the
        /// data store to stop and then for it to start again.
        /// </summary>
        public void Restart()
        {
            RestartRequested?.Invoke(this, EventArgs.Empty);
            TaskExtensions.RunSync<Func<bool>, TimeSpan, bool>(TaskExtensions.WaitForTruth, () => !_dataStore.IsStarted, TimeSpan.FromSeconds(30));
            TaskExtensions.RunSync<Func<bool>, TimeSpan, bool>(TaskExtensions.WaitForTruth, () => _dataStore.IsStarted, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// This method and the data wrappers that follow pass their arguments to the
        /// IDataStoreWrapperSvc method of the same name and block on it with RunSync.
        /// </summary>
        public ThresholdDto AddUpdateThreshold(Guid regionId, ThresholdItem thresholdItem, bool isOver)
        {
            return TaskExtensions.RunSync(_wrapper.AddUpdateThreshold, regionId, thresholdItem, isOver);
        }
        public IEnumerable<ThresholdDto> AddUpdateThresholds(Guid regionId, IEnumerable<ThresholdDto> thresholdDtos)
        {
            return TaskExtensions.RunSync(_wrapper.AddUpdateThresholds, regionId, thresholdDtos);
        }
        public IEnumerable<ThresholdDto> GetThresholds(Guid regionId)
        {
            return TaskExtensions.RunSync(_wrapper.GetThresholds, regionId);
        }
        public bool DeleteThresholds(Guid regionId)
        {
            return TaskExtensions.RunSync(_wrapper.DeleteThresholds, regionId);
        }
        public bool DeleteThreshold(Guid thresholdId)
        {
            return TaskExtensions.RunSync(_wrapper.DeleteThreshold, thresholdId);
        }
        public bool DeleteCamera(Guid cameraId)
        {
            return TaskExtensions.RunSync(_wrapper.DeleteCamera, cameraId);
        }

        public bool AddUpdateCounters(Guid regionId, CameraItem cameraItem, IEnumerable<CounterItem> counterItems, bool isIn)
        {
            return TaskExtensions.RunSync(_wrapper.AddUpdateCounters, regionId, cameraItem, counterItems, isIn);
        }
        public IEnumerable<CounterDto> GetCounters(Guid regionId)
        {
            return TaskExtensions.RunSync(_wrapper.GetCounters, regionId);
        }
        public IEnumerable<CounterDto> GetCounters(bool isIn, Guid exceptRegionId)
        {
            return TaskExtensions.RunSync(_wrapper.GetCounters, isIn, exceptRegionId);
        }
        public bool DeleteCounters(Guid regionId, bool isIn)
        {
            return TaskExtensions.RunSync(_wrapper.DeleteCounters, regionId, isIn);
        }
        public bool DeleteCounter(Guid counterId)
        {
            return TaskExtensions.RunSync(_wrapper.DeleteCounter, counterId);
        }

        public RegionDto AddUpdateRegion(RegionItem regionItem)
        {
            return TaskExtensions.RunSync(_wrapper.AddUpdateRegion, regionItem);
        }
        public RegionDto AddUpdateRegion(RegionDto regionDto)
        {
            return TaskExtensions.RunSync(_wrapper.AddUpdateRegion, regionDto);
        }
        public IEnumerable<RegionDto> GetRegions()
        {
            return TaskExtensions.RunSync(_wrapper.GetRegions);
        }
        public bool DeleteRegion(Guid regionId)
        {
            return TaskExtensions.RunSync(_wrapper.DeleteRegion, regionId);
        }

        public OccupancyLogDto AddUpdateOccupancyLog(Guid regionId, OccupancyLogItem logItem)
        {
            return TaskExtensions.RunSync(_wrapper.AddUpdateOccupancyLog, regionId, logItem);
        }
        public OccupancyLogDto GetOccupancyLog(Guid regionId)
        {
            return TaskExtensions.RunSync(_wrapper.GetOccupancyLog, regionId);
        }

        public VideoXpertDto AddUpdateVideoXpert(VideoXpertItem videoXpertItem)
        {
            return TaskExtensions.RunSync(_wrapper.AddUpdateVideoXpert, videoXpertItem);
        }
        public VideoXpertDto AddUpdateVideoXpert(VideoXpertDto videoXpertDto)
        {
            return TaskExtensions.RunSync(_wrapper.AddUpdateVideoXpert, videoXpertDto);
        }
        public VideoXpertDto GetVideoXpert()
        {
            return TaskExtensions.RunSync(_wrapper.GetVideoXpert);
        }
        /// <summary>
        /// Null when no VideoXpert record is stored, because the type pattern does not match a null
        /// result.
        /// </summary>
        public VideoXpertItem LastWorkingVxItem => GetVideoXpert() is VideoXpertDto vx
            ? new VideoXpertItem { Host = vx.Host, Port = vx.Port, Username = vx.Username, Password = vx.Password }
            : null;
        public bool CanLogin(VideoXpertItem videoXpertItem)
        {
            // Only the first element of the tuple returned by CanLoginWithRole is used.
            return TaskExtensions.RunSync(() => _vxSdk.CanLoginWithRole(ToVxInfo(videoXpertItem))).Item1;
        }
        public bool IsVxCompatible(VideoXpertItem videoXpertItem)
        {
            // Version comparison: a VX reporting 3.10 fails and 3.11.0 passes, because
            // Version(3,11) has an undefined build, which compares lower than 0.
            return TaskExtensions.RunSync(() => _vxSdk.GetVxVersion(ToVxInfo(videoXpertItem))) >= new Version(3, 11);
        }
        private static VxInfo ToVxInfo(VideoXpertItem item)
        {
            return new VxInfo { Host = item.Host, Port = (ushort)item.Port, Username = item.Username, Password = item.Password };
        }
        /// <summary>
        /// Builds one association for each VX device that has unidirectional line counters, listing
        /// the id and name of each of its counters.
        /// </summary>
        public IEnumerable<CameraAssociation> GetCameraAssociations()
        {
            return TaskExtensions.RunSync(async () =>
            {
                var associations = new List<CameraAssociation>();
                foreach (var device in await _vxSdk.GetDevicesWithUnidirectionalLineCounters())
                {
                    associations.Add(new CameraAssociation
                    {
                        Camera = new CameraItem { VxDeviceId = device.DeviceId, Name = device.Name, Host = device.Host, Port = device.Port },
                        Counters = (await device.GetUnidirectionalLineCounters()).Select(c => new CounterItem(c.Id, c.Name)).ToList()
                    });
                }
                return associations;
            });
        }
        /// <summary>
        /// A restart is requested only when deletion succeeds; the call then waits for the data
        /// store to stop and start again before returning true.
        /// </summary>
        public bool DeleteAllData()
        {
            bool result = TaskExtensions.RunSync(_wrapper.DeleteAllData);
            if (result)
            {
                RestartRequested?.Invoke(this, EventArgs.Empty);
                TaskExtensions.RunSync<Func<bool>, TimeSpan, bool>(TaskExtensions.WaitForTruth, () => !_dataStore.IsStarted, TimeSpan.FromSeconds(30));
                TaskExtensions.RunSync<Func<bool>, TimeSpan, bool>(TaskExtensions.WaitForTruth, () => _dataStore.IsStarted, TimeSpan.FromSeconds(30));
            }

            return result;
        }
        #endregion
    }
}
