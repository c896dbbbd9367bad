/*
 * Runs the service's start, stop and restart cycle across the remoting server, data store,
 * VideoXpert session, web server and RTSP manager. Start brings up the remoting server with the
 * shared action handler, launches a long-running restart loop, then starts the remaining services
 * in a fixed order; Stop ends that loop and tears everything down. A restart is signalled through
 * one AutoResetEvent, which is set either by the handler's RestartRequested event or by a
 * background task that keeps retrying the VideoXpert login and fires once it succeeds. Each
 * restart runs StopImpl and then StartImpl inside the restart loop.
 */
using NLog;
using OCCommon;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.Remoting;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Rtsp.Types;
using OCCommon.Services.ServiceFactory;
using OCCommon.Services.VxSdk;
using OCCommon.Services.VxSdk.Types;
using OCService.Services.DataStore;
using OCService.Services.DataStore.Types.Entities;
using OCService.Services.Mapper;
using OCService.Services.RtspMgr;
using OCService.Services.RtspMgr.Types;
using OCService.Services.WebServer;
using OCService.Services.ServiceMgr.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OCService.Properties;

namespace OCService.Services.ServiceMgr
{
    internal class ServiceMgrSvc: IServiceMgrSvc
    {
        #region Member Variables

        private readonly IRemotingSvc _remoting;
        private readonly IServiceFactorySvc _serviceFactory;
        private readonly IDataStoreSvc _dataStore;
        private readonly IWebServerSvc _webServer;
        private readonly IVxSdkSvc _vxSdk;
        private readonly IRtspMgrSvc _rtspMgr;
        private readonly IMapperSvc _mapper;
        /// <summary>
        /// The one handler instance that is both served through remoting and watched for restart
        /// requests.
        /// </summary>
        private ServiceActionHandler _actionHandler;
        private Task _restartTask;
        private CancellationTokenSource _restartCts;
        private Task _restartOnVxConnectTask;
        private CancellationTokenSource _restartOnVxConnectCts;
        /// <summary>
        /// Wakes RestartTask. A Set stays pending until one WaitOne consumes it, so several Sets
        /// made before the loop waits again produce a single restart.
        /// </summary>
        private readonly AutoResetEvent _resetSvc;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Construction

        public ServiceMgrSvc(IRemotingSvc remoting, IServiceFactorySvc serviceFactory, 
            IDataStoreSvc dataStore, IWebServerSvc webServer, IVxSdkSvc vxSdk, IRtspMgrSvc rtspMgr, 
            IMapperSvc mapper)
        {
            _remoting = remoting;
            _serviceFactory = serviceFactory;
            _dataStore = dataStore;
            _webServer = webServer;
            _vxSdk = vxSdk;
            _rtspMgr = rtspMgr;
            _mapper = mapper;
            _resetSvc = new AutoResetEvent(false);
            // This is the same instance Start hands to the remoting server, so a remote restart
            // request raises the event subscribed here.
            _actionHandler = _serviceFactory.Resolve<ServiceActionHandler>();
            _actionHandler.RestartRequested += OnRestartRequested;
        }

        #endregion

        #region Event Consumption

        private void OnRestartRequested(object sender, EventArgs e)
        {
            // Only signals the event; the stop and start work runs in RestartTask, not on the
            // remote caller's thread.
            _resetSvc.Set();
        }
        #endregion

        #region Implementation

        public async Task Start()
        {
            // The remoting server and the restart loop start before StartImpl, and StopImpl never
            // stops them, so restarts can be requested and served while the other services cycle.
            await _remoting.ServerStart(_actionHandler);

            _restartCts = new CancellationTokenSource();
            _restartTask = TaskExtensions.RunLong(RestartTask);

            await StartImpl();
        }
        public async Task Stop()
        {
            // Cancel first and then Set, so the woken loop sees the cancellation and exits instead
            // of restarting.
            _restartCts.Cancel();
            _resetSvc.Set();
            await _restartTask;
            // If the loop was mid-restart when Stop ran, it exits without consuming the Set, so
            // this clears the leftover signal.
            _resetSvc.Reset();

            await StopImpl();
        }

        private async Task StartImpl()
        {
            // The data store must run before LoginToVx, because the VideoXpert credentials are
            // read from it.
            await _dataStore.Start();
            await LoginToVx();

            // Started after the login attempt, so the watcher can tell whether that attempt
            // already succeeded.
            _restartOnVxConnectCts = new CancellationTokenSource();
            _restartOnVxConnectTask = TaskExtensions.RunLong(RestartOnVxConnectTask);

            await _webServer.Start();
            // Cameras are registered with the RTSP manager before it starts.
            await AddToRtspMgr();
            await _rtspMgr.Start();
            await UpdateCounterNames();
        }
        private async Task StopImpl()
        {
            // The watcher is cancelled and awaited first so it cannot log in or signal a restart
            // while the services are stopping.
            _restartOnVxConnectCts.Cancel();
            await _restartOnVxConnectTask;

            await _dataStore.Stop();
            await _webServer.Stop();
            await _rtspMgr.Stop();
            await _vxSdk.Logout();
        }

        /// <summary>
        /// Copies the current VideoXpert counter names onto the stored counters. For example, a
        /// stored counter named "Door A" whose analytic VX now calls "Entrance" is renamed and
        /// saved. Enrollments whose device is not in VX's device list are left alone.
        /// </summary>
        private async Task UpdateCounterNames()
        {
            IEnumerable<VxDevice> devices = await _vxSdk.GetDevicesWithUnidirectionalLineCounters();
            IEnumerable<CounterEnrollmentsEntity> enrollments =
                await _dataStore.GetCounterEnrollments(null);
            Dictionary<string, IEnumerable<VxAnalyticBehavior>> deviceCounterCache = 
                new Dictionary<string, IEnumerable<VxAnalyticBehavior>>();

            foreach (CounterEnrollmentsEntity counterEnrollment in enrollments)
            {
                VxDevice device =
                    devices.FirstOrDefault(d => d.DeviceId == counterEnrollment.Counter.Camera.VxDeviceId);
                if (device != null)
                {
                    IEnumerable<VxAnalyticBehavior> counters = Enumerable.Empty<VxAnalyticBehavior>();
                    // Caches the counter list per device, so a device with several enrolled
                    // counters is queried only once.
                    if (!deviceCounterCache.TryGetValue(device.DeviceId, out counters))
                    {
                        counters = await device.GetUnidirectionalLineCounters();
                        deviceCounterCache[device.DeviceId] = counters;
                    }

                    VxAnalyticBehavior counter = counters.FirstOrDefault(b => b.Id == counterEnrollment.Counter.AnalyticId);
                    if (counter != null && counterEnrollment.Counter.Name != counter.Name)
                    {
                        counterEnrollment.Counter.Name = counter.Name;

                        await _dataStore.SaveEntity(counterEnrollment.Counter, false);
                    }
                }
            }
        }
        /// <summary>
        /// Registers every stored camera with the RTSP manager. Each camera gets its counter
        /// enrollments, the thresholds of the regions those enrollments belong to, and its RTSP
        /// endpoint, all mapped to DTOs.
        /// </summary>
        private async Task AddToRtspMgr()
        {
            IEnumerable<CameraEntity> cameras = await _dataStore.GetCameras(null);
            foreach(CameraEntity camera in cameras)
            {
                IEnumerable<CounterEnrollmentsEntity> enrollments =
                    await _dataStore.GetCounterEnrollments(ce => ce.Counter.CameraFk.Value == camera.Id.Value);

                IEnumerable<Guid> regionIds = enrollments.Select(ce => ce.RegionFk.Value);
                IEnumerable<ThresholdEntity> thresholds = await _dataStore.GetThresholds(t => regionIds.Contains(t.RegionFk.Value));

                CameraDto cameraDto = _mapper.Mapper.Map<CameraDto>(camera);
                IEnumerable<CounterEnrollmentsDto> enrollmentDtos =
                    _mapper.Mapper.Map<IEnumerable<CounterEnrollmentsDto>>(enrollments);
                IEnumerable<ThresholdDto> thresholdDtos =
                    _mapper.Mapper.Map<IEnumerable<ThresholdDto>>(thresholds);
                
                RtspEndpointInfo rtspInfo = await GetEndpointInfo(cameraDto);
                // A camera with no metadata data source is skipped and stays unregistered until
                // the next restart.
                if (rtspInfo != null)
                {
                    CameraModelData cameraModel = 
                        new CameraModelData(cameraDto, enrollmentDtos, thresholdDtos, rtspInfo);
                    _rtspMgr.AddCamera(cameraModel);
                }
            }
        }
        /// <summary>
        /// Returns null when VX has no metadata data source for the device. Otherwise the endpoint
        /// is the unicast metadata URL, replaced by endpointOverride only when that string passes
        /// IsValid.
        /// </summary>
        private async Task<RtspEndpointInfo> GetEndpointInfo(CameraDto cameraDto, string endpointOverride = "")
        {
            RtspEndpointInfo rtspInfo = null;
            VxDataSource metadataDataSource = await _vxSdk.GetMetadataDataSource(cameraDto.VxDeviceId);

            if (metadataDataSource == null)
            {
                Log.Warn($"Unable to GetMetadataDataSource for {cameraDto.Host}. Ignoring camera until service restart");
            }

            if (metadataDataSource != null)
            {
                rtspInfo = new RtspEndpointInfo();
                rtspInfo.Host = cameraDto.Host;
                rtspInfo.Port = (ushort)cameraDto.Port;
                rtspInfo.Endpoint = metadataDataSource.UnicastMetadataUrl;
                rtspInfo.PreferTcp = Settings.Default.PreferTcpMetadata;
                if (endpointOverride.IsValid())
                {
                    rtspInfo.Endpoint = endpointOverride;
                }
            }

            return rtspInfo;
        }

        /// <summary>
        /// Does nothing when no VideoXpert record is stored, which leaves the SDK logged out and
        /// lets RestartOnVxConnectTask keep retrying.
        /// </summary>
        private async Task LoginToVx()
        {
            VideoXpertEntity entity = await _dataStore.GetVideoXpert();
            if (entity != null)
            {
                VxInfo vxInfo =
                    new VxInfo()
                    {
                        Host = entity.Host,
                        Port = (ushort)entity.Port,
                        Username = entity.Username,
                        Password = entity.Password,
                    };
                // Logs out first, so a new login replaces any session left from before.
                await _vxSdk.Logout();
                await _vxSdk.Login(vxInfo);
            }
        }
        #endregion

        #region Task

        /// <summary>
        /// Blocks on the event rather than polling. Each wake-up triggers one full stop-then-start
        /// cycle unless cancellation was requested.
        /// </summary>
        private async Task RestartTask()
        {
            while (!_restartCts.IsCancellationRequested)
            {
                _resetSvc.WaitOne();
                // Rechecked after waking, because Stop wakes the loop only to end it.
                if (!_restartCts.IsCancellationRequested)
                {
                    await StopImpl();
                    await StartImpl();
                }
            }
        }

        /// <summary>
        /// Does nothing if StartImpl's login worked. Otherwise it retries LoginToVx, waiting 5
        /// seconds between failed attempts, until it logs in or is cancelled.
        /// </summary>
        private async Task RestartOnVxConnectTask()
        {
            if (!_vxSdk.IsLoggedIn)
            {
                while (!_vxSdk.IsLoggedIn && !_restartOnVxConnectCts.IsCancellationRequested)
                {
                    await LoginToVx();

                    if (!_vxSdk.IsLoggedIn)
                    {
                        await TaskExtensions.ShortcutDelay(TimeSpan.FromSeconds(5), _restartOnVxConnectCts.Token);
                    }
                }

                if (!_restartOnVxConnectCts.IsCancellationRequested)
                {
                    // Triggers a restart after a late login, so the cameras and counter names that
                    // need VX are loaded by a fresh StartImpl.
                    _resetSvc.Set();
                }
            }
        }

        #endregion
    }
}
