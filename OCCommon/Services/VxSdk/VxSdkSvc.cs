/*
 * Wraps one logged-in VXSystem session: Login opens it, Logout tears it down, and the query,
 * event-injection and data-object methods all run against the stored session. Every SDK call goes
 * through Run, which moves it onto a thread-pool task and serialises it with a one-slot semaphore,
 * skipping it unless a session exists or force is set. Public operations call TestConnection
 * first, which needs a session, the _isOnline flag and a live current-user lookup.
 * SystemInternalEvent keeps _isOnline in step with SDK connection events and relays it through
 * ConnectionChanged. CanAuthenticate, CanLoginWithRole and the GetVxVersion overload taking info
 * each open a separate VXSystem rather than using the stored one.
 */
using NLog;
using OCCommon.Extensions;
using OCCommon.Services.VxSdk.Types;
using OCCommon.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using VxSdkNet;
using Filters = VxSdkNet.Filters;
using Results = VxSdkNet.Results;

namespace OCCommon.Services.VxSdk
{
    internal class VxSdkSvc : IVxSdkSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed as the fourth VXSystem constructor argument by every method here that opens a
        /// system.
        /// </summary>
        private const string VxSdkKey = "DCovPywTKiY5LgolLiYsKCI/MywlBRUTdxAAD24bPy8oNQwoOTY7Oy0oIwAkLy0/";

        /// <summary>
        /// Initial and maximum count of 1, so at most one call wrapped by Run executes at a time
        /// across all callers of this instance.
        /// </summary>
        private readonly SemaphoreSlim _vxSdkSem;
        /// <summary>
        /// The session kept after a successful Login, and null before it. IsLoggedIn and every
        /// non-forced Run depend on it.
        /// </summary>
        private VXSystem _system;

        /// <summary>
        /// Set true on login and on CONNECTED events, and set false by the Logout teardown and by
        /// ZOMBIE, NETWORK_DISCONNECTED or LICENSE_DENIED events. TestConnection refuses to call
        /// the SDK while it is false.
        /// </summary>
        private bool _isOnline;

        /// <summary>
        /// Raised from SystemInternalEvent after each SDK internal event, carrying the current
        /// _isOnline value.
        /// </summary>
        public event EventHandler<bool> ConnectionChanged;

        public VxInfo Info { get; private set; }
        /// <summary>
        /// Empty after a successful login; otherwise the failing result code as text or the
        /// exception message. Logout leaves it unchanged.
        /// </summary>
        public string LoginResult { get; private set; }
        /// <summary>
        /// Login assigns _system before Info, so the session reads as logged in only once both are
        /// set.
        /// </summary>
        public bool IsLoggedIn => _system != null && Info != null;

        /// <summary>
        /// Builds a new policy on each read, with a one-day sliding expiration.
        /// </summary>
        private CacheItemPolicy DataSourcePolicy => new CacheItemPolicy { SlidingExpiration = TimeSpan.FromDays(1) };


        public VxSdkSvc()
        {
            _vxSdkSem = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// A second call while a session exists does nothing. The token path is used whenever
        /// AuthToken is valid, otherwise username and password. The login calls are forced through
        /// Run because IsLoggedIn is still false at that point.
        /// </summary>
        public async Task Login(VxInfo info)
        {
            if (IsLoggedIn)
            {
                Log.Debug("Unable to Login, already logged in");
                return;
            }

            if (info == null || !info.IsValid)
            {
                Log.Warn("Unable to Login, info is not valid");
                return;
            }

            try
            {
                var system = new VXSystem(info.Host, (int)info.Port, true, VxSdkKey);
                var result = default(Results.Value);

                if (info.AuthToken.IsValid())
                {
                    result = await Run(() => system.Login(info.AuthToken), true);
                }
                else
                {
                    result = await Run(() => system.Login(info.Username, info.Password), true);
                }

                if (result.IsSuccessful())
                {
                    Log.Debug($"{result}: Successfully logged in to VX");
                    LoginResult = string.Empty;

                    // The handler is attached only after _system is stored, and Info is assigned
                    // last, which is what makes IsLoggedIn true.
                    _isOnline = true;
                    _system = system;
                    system.InternalEvent += SystemInternalEvent;
                    Info = info;

                    // When this holds, AddSituations makes sure each situation type exists on the
                    // server; its Run exceptions land in the catch below.
                    if (IsLoggedIn)
                    {
                        await AddSituations();
                    }
                }
                else
                {
                    Log.Error($"{result}: Unable to Login to VideoXpert");
                    LoginResult = result.ToString();
                    // This system was never stored in _system, so it is disposed directly here.
                    system.Dispose();
                    await Logout(true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while Login");
                // LoginResult keeps the exception message for callers to inspect.
                LoginResult = ex.Message;
                await Logout(true);
            }
        }

        /// <summary>
        /// The private overload is called without force, so its own logged-in check repeats this
        /// one.
        /// </summary>
        public async Task Logout()
        {
            if (!IsLoggedIn)
            {
                Log.Debug("Unable to Logout, not logged in");
                return;
            }

            await Logout(false);
        }

        /// <summary>
        /// force skips the logged-in guard so that Login's failure paths can reach the teardown.
        /// </summary>
        private async Task Logout(bool force = false)
        {
            if (!force && !IsLoggedIn)
            {
                Log.Debug("Unable to Logout, not logged in");
                return;
            }

            await Run(() =>
            {
                _isOnline = false;

                if (_system != null)
                {
                    // The handler is detached before disposing, so no further events from this
                    // system change _isOnline.
                    _system.InternalEvent -= SystemInternalEvent;
                    _system.Dispose();
                    _system = null;
                }

                Info = null;
            });
        }

        /// <summary>
        /// Performs a test login on a separate VXSystem that the using declaration disposes at
        /// method end, leaving the stored session untouched. On success it returns true with the
        /// current user's name (null if Currentuser is null). Otherwise the pair comes from
        /// GetValidationResult on the failure result, or on a ValidationException when info is
        /// missing or invalid.
        /// </summary>
        public async Task<(bool, string)> CanAuthenticate(VxInfo info)
        {
            var result = Results.Value.SESSION_ERROR;

            if (info != null && info.IsValid)
            {
                using var system = new VXSystem(info.Host, (int)info.Port, true, VxSdkKey);

                if (info.AuthToken.IsValid())
                {
                    result = await Run(() => system.Login(info.AuthToken), true);
                }
                else
                {
                    result = await Run(() => system.Login(info.Username, info.Password), true);
                }

                if (result.IsSuccessful())
                {
                    // These calls are forced because they act on the local system while IsLoggedIn
                    // may be false.
                    var name = (await Run(() => system.Currentuser, true))?.Name;
                    await Run(() => system.Logout(), true);
                    return (true, name);
                }
            }
            else
            {
                return new ValidationException("Invalid VX host or port").GetValidationResult();
            }

            return result.GetValidationResult();
        }

        /// <summary>
        /// Works like CanAuthenticate, except that success also needs the current user to hold a
        /// role whose Name equals role exactly (case-sensitive ==). A null user or null Roles
        /// passes as success; a missing role turns the result into PERMISSION_ERROR.
        /// </summary>
        public async Task<(bool, string)> CanLoginWithRole(VxInfo info, string role = "administrator")
        {
            var result = Results.Value.SESSION_ERROR;

            if (info != null && info.IsValid)
            {
                using var system = new VXSystem(info.Host, (int)info.Port, true, VxSdkKey);

                if (info.AuthToken.IsValid())
                {
                    result = await Run(() => system.Login(info.AuthToken), true);
                }
                else
                {
                    result = await Run(() => system.Login(info.Username, info.Password), true);
                }

                if (result == Results.Value.SUCCESS)
                {
                    var user = await Run(() => system.Currentuser, true);

                    if (user != null && user.Roles != null && !user.Roles.Any(r => r.Name == role)) // null is till getting pulled from Vx...
                    {
                        result = Results.Value.PERMISSION_ERROR;
                    }

                    await Run(() => system.Logout(), true);
                }
            }
            else
            {
                return new ValidationException("Invalid VX host or port").GetValidationResult();
            }

            return result.GetValidationResult();
        }

        /// <summary>
        /// Logs in on a separate system, reads the host device's version string and parses it with
        /// Version.TryParse. For example, "3.12.0" gives major 3, minor 12, build 0, while an
        /// unparsable string or a failed login leaves null.
        /// </summary>
        public async Task<Version> GetVxVersion(VxInfo info)
        {
            Version version = null;

            if (info != null && info.IsValid)
            {
                using var system = new VXSystem(info.Host, (int)info.Port, true, VxSdkKey);
                var result = Results.Value.SESSION_ERROR;

                if (info.AuthToken.IsValid())
                {
                    result = await Run(() => system.Login(info.AuthToken), true);
                }
                else
                {
                    result = await Run(() => system.Login(info.Username, info.Password), true);
                }

                if (result.IsSuccessful())
                {
                    var device = system.HostDevice;

                    if (device != null && device.Version.IsValid())
                    {
                        Version.TryParse(device.Version, out version);
                    }
                }
                else
                {
                    Log.Warn("Attempt to GetVxVersion failed, unable to Login");
                }

                // Logout runs whether or not the login succeeded, before the using declaration
                // disposes system.
                await Run(() => system.Logout(), true);
            }
            else
            {
                Log.Warn("Attempt to GetVxVersion failed, info is null or invalid");
            }

            return version;
        }

        /// <summary>
        /// Reads the same version as the overload above, but from the stored session after
        /// TestConnection. Any exception from the device read is logged and null is returned.
        /// </summary>
        public async Task<Version> GetVxVersion()
        {
            Version version = null;

            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetVxVersion failed, unable to TestConnection");
                return version;
            }

            try
            {
                var device = _system.HostDevice;

                if (device != null && device.Version.IsValid())
                {
                    Version.TryParse(device.Version, out version);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while GetVxVersion");
            }

            return version;
        }

        /// <summary>
        /// Runs a two-stage search. It first finds online, analytics-enabled cameras from one
        /// manufacturer and keeps those whose licensed features include either of two license
        /// names. Then, for each such device, it checks its online, analytics-enabled video data
        /// sources for an enabled unidirectional object line counter. The result is empty when not
        /// connected; after an exception, the devices found so far are returned.
        /// </summary>
        public async Task<IEnumerable<VxDevice>> GetDevicesWithUnidirectionalLineCounters()
        {
            var devices = new List<VxDevice>();

            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetDevicesWithUnidirectionalLineCounters failed, unable to TestConnection");
                return devices;
            }

            try
            {
                var filters = new Dictionary<Filters.Value, string>
                {
                    { Filters.Value.DEVICE_TYPE, "camera" },
                    { Filters.Value.DEVICE_ON_LINE, "online" },
                    { Filters.Value.DEVICE_MANUFACTURER, "Pelco" },
                    { Filters.Value.DEVICE_ANALYTIC_ENABLED, "true" }
                };

                // Pelco Devices, Licensed, Has DataSources with Analytic Configurations
                var serDevices = (await Run(() => _system.GetDevices(filters)))
                    .Where(d => d.LicensedFeatures?.Any(lf => new[] { "ANLY-PELCO-DNN-LIC", "ANLY-PELCO-DNN-TRIAL-LIC" }.Any(lf2 => lf2 == lf)) == true);

                // Reassigning filters here works only because the first Run has already completed.
                // The lambda in the next Run captures the variable, not its value, so it sees this
                // second dictionary.
                filters = new Dictionary<Filters.Value, string>
                {
                    { Filters.Value.DEVICE_ON_LINE, "online" },
                    { Filters.Value.DATASOURCE_ANLY_ENABLED, "true" },
                    { Filters.Value.DEVICE_TYPE, "video" }
                };

                // serDevices is a deferred Where, so the license check runs as this loop
                // enumerates it.
                foreach (var serDevice in serDevices)
                {
                    var serDataSources = await Run(() => serDevice.GetDataSources(filters));

                    foreach (var serDataSource in serDataSources)
                    {
                        // A null AnalyticConfigs or AnalyticBehaviors counts as no match through
                        // the == true comparisons.
                        var hasLineCounter = serDataSource.AnalyticConfigs?.Any(ac =>
                        {
                            return ac.AnalyticBehaviors?.Any(ab =>
                            {
                                return
                                    ab.IsEnabled &&
                                    ab.BehaviorType == AnalyticBehavior.AnalyticBehaviorType.OBJECT_LINE_COUNTER &&
                                    ab.ObjectLineCounter != null &&
                                    ab.ObjectLineCounter.LineCounterType == ObjectLineCounter.LineCounterTypes.UNIDIRECTIONAL;
                            }) == true;

                        }) == true;

                        if (hasLineCounter)
                        {
                            devices.Add(new VxDevice(this, serDevice));
                            // Stops at the first matching data source, so each device is added at
                            // most once.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while GetDevicesWithUnidirectionalLineCounters");
            }

            return devices;
        }

        /// <summary>
        /// Finds the device by id and wraps its first online, analytics-enabled data source under
        /// the metadata type filter. Returns null when not connected, when the id is invalid or
        /// when nothing matches. Exceptions from Run are not caught here and reach the caller.
        /// </summary>
        public async Task<VxDataSource> GetMetadataDataSource(string deviceId)
        {
            VxDataSource dataSource = null;

            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetMetadataDataSource failed, unable to TestConnection");
                return dataSource;
            }

            if (!deviceId.IsValid())
            {
                Log.Warn("Attempt to GetMetadataDataSource failed, deviceId is invalid");
                return dataSource;
            }

            var filters = new Dictionary<Filters.Value, string>
            {
                { Filters.Value.DEVICE_ID, deviceId }
            };

            var serDevices = await Run(() => _system.GetDevices(filters));
            // Only the first device returned is used.
            var serDevice = serDevices.FirstOrDefault();

            if (serDevice != null)
            {
                filters = new Dictionary<Filters.Value, string>
                {
                    { Filters.Value.DEVICE_ON_LINE, "online" },
                    { Filters.Value.DATASOURCE_ANLY_ENABLED, "true" },
                    { Filters.Value.DEVICE_TYPE, "metadata" }
                };

                var serDataSource = (await Run(() => serDevice.GetDataSources(filters))).FirstOrDefault();

                if (serDataSource != null)
                {
                    dataSource = new VxDataSource(serDataSource);
                }
            }

            return dataSource;
        }

        /// <summary>
        /// Queries data sources with the given id under the DEVICE_ID filter and wraps the first
        /// result. Returns null when not connected, when the id is invalid or when nothing is
        /// found; exceptions from Run reach the caller.
        /// </summary>
        public async Task<VxDataSource> GetDataSource(string dataSourceId)
        {
            VxDataSource dataSource = null;

            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetDataSource failed, unable to TestConnection");
                return dataSource;
            }

            if (!dataSourceId.IsValid())
            {
                Log.Warn("Attempt to GetDataSource failed, dataSourceId is invalid");
                return dataSource;
            }

            var filters = new Dictionary<Filters.Value, string>
            {
                { Filters.Value.DEVICE_ID, dataSourceId }
            };

            var serDataSources = await Run(() => _system.GetDataSources(filters));

            if (serDataSources.Any())
            {
                dataSource = new VxDataSource(serDataSources.First());
            }

            return dataSource;
        }

        /// <summary>
        /// Copies the validated fields into an SDK NewEvent and injects it on the stored session.
        /// The outcome is only logged, not returned.
        /// </summary>
        public async Task InjectEvent(VxNewEvent newEvent)
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to InjectEvent failed, unable to TestConnection");
                return;
            }

            if (newEvent == null || !newEvent.IsValid)
            {
                Log.Warn("Attempt to InjectEvent failed, newEvent is invalid");
                return;
            }

            var serNewEvent = new NewEvent
            {
                SituationType = newEvent.SituationType,
                GeneratorDeviceId = newEvent.GeneratorDeviceId,
                SourceDeviceId = newEvent.SourceDeviceId,
                Properties = newEvent.Properties,
                Time = newEvent.Time
            };

            var result = await Run(() => _system.InjectEvent(serNewEvent));

            if (result == Results.Value.SUCCESS)
            {
                Log.Debug($"{result}: Successfully injected a new event into VideoXpert");
            }
            else
            {
                Log.Error($"{result}: Failed to inject a new event into VideoXpert");
            }
        }

        /// <summary>
        /// Serialises data to JSON and stores it in the current user's data object whose ClientType
        /// is id. A new private object is added only when GetDataObject finds none; otherwise the
        /// found object's Data property is assigned the new JSON.
        /// </summary>
        public async Task SaveData<T>(string id, T data)
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to SaveData failed, unable to TestConnection");
                return;
            }

            if (!id.IsValid() || data == null)
            {
                Log.Warn("Attempt to SaveData failed, data is invalid");
                return;
            }

            var serData = Utils.SerializeJson(data);

            // A serialisation result that fails the IsValid check stops the save before anything
            // is stored.
            if (!serData.IsValid())
            {
                Log.Warn("Attempt to SaveData failed, unable to serialize");
                return;
            }

            var dataObj = await GetDataObject(id);

            if (dataObj == null)
            {
                // The id is stored as ClientType, which is the key GetDataObject matches on.
                var newDataObj = new NewDataObject
                {
                    IsPrivate = true,
                    ClientType = id,
                    Data = serData
                };

                await Run(() => _system.AddDataObject(newDataObj));
            }
            else
            {
                dataObj.Data = serData;
            }
        }

        /// <summary>
        /// Reads back what SaveData stored under id for the current user and deserialises it as T.
        /// Returns default(T) when not connected, when the id is invalid or when no object exists.
        /// </summary>
        public async Task<T> GetData<T>(string id)
        {
            var data = default(T);

            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetData failed, unable to TestConnection");
                return data;
            }

            if (!id.IsValid())
            {
                Log.Warn("Attempt to GetData failed, id is invalid");
                return data;
            }

            var dataObj = await GetDataObject(id);

            if (dataObj != null)
            {
                data = Utils.DeserializeJson<T>(dataObj.Data);
            }

            return data;
        }

        /// <summary>
        /// TestConnection has already fetched Currentuser once, so a successful call makes two
        /// current-user requests.
        /// </summary>
        public async Task<User> GetUser()
        {
            User user = null;

            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetUser failed, unable to TestConnection");
                return user;
            }

            return await Run(() => _system.Currentuser);
        }

        /// <summary>
        /// Fetches all data objects (null filter) and takes the first whose ClientType equals id
        /// and whose owner name is valid and equals the current user's name.
        /// </summary>
        private async Task<DataObject> GetDataObject(string id)
        {
            var user = await GetUser();

            return (await Run(() => _system.GetDataObjects(null)))
                .FirstOrDefault(obj => obj.ClientType == id &&
                                       obj.OwnerName.IsValid() &&
                                       obj.OwnerName == user.Name);
        }

        /// <summary>
        /// Checks three gates, cheapest first: a session, the _isOnline flag kept by SDK events,
        /// and finally a real round-trip asking for the current user. A null user or an exception
        /// yields false.
        /// </summary>
        private async Task<bool> TestConnection()
        {
            var success = false;

            if (!IsLoggedIn)
            {
                Log.Info("Attempted to TestConnection before logging in");
                return success;
            }

            if (!_isOnline)
            {
                Log.Warn("Attempted to TestConnection although the connection to VX appears down or your license expired");
                return success;
            }

            try
            {
                success = await Run(() => _system.Currentuser) != null;
            }
            catch (Exception)
            {
                // Logged by Run: the connection to VX is down
            }

            return success;
        }

        /// <summary>
        /// Adapts an Action to the generic Run by returning a dummy true, so both share the
        /// semaphore and force handling.
        /// </summary>
        private async Task Run(Action action, bool force = false)
        {
            await Run(() =>
            {
                action.Invoke();
                return true;
            }, force);
        }

        /// <summary>
        /// Runs func on a thread-pool task while holding _vxSdkSem, so blocking SDK calls stay off
        /// the caller's thread and never overlap. Without force, func is skipped when IsLoggedIn is
        /// false and default(T) is returned (null for reference types, false for bool). Exceptions
        /// are logged and rethrown to the awaiting caller.
        /// </summary>
        public async Task<T> Run<T>(Func<T> func, bool force = false)
        {
            var value = default(T);

            await Task.Run(async () =>
            {
                try
                {
                    await _vxSdkSem.WaitAsync();

                    // IsLoggedIn is read after the semaphore is taken, so any teardown queued
                    // earlier through Run has already finished.
                    if (force || IsLoggedIn)
                    {
                        value = func.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Threw while executing a VXSDK call");
                    throw;
                }
                finally
                {
                    // Released in finally so a throwing SDK call does not block every later call.
                    _vxSdkSem.Release();
                }
            });

            // value is assigned inside the task's closure, and the await above guarantees that
            // assignment is done before it is read here.
            return value;
        }

        /// <summary>
        /// Looks up each type from Const.Situations, passing the type string as the DEVICE_TYPE
        /// filter value. A missing type is added with the fixed settings below and then queried
        /// again. Add failures are only logged; exceptions from Run go up to Login's catch.
        /// </summary>
        private async Task AddSituations()
        {
            foreach (var situationType in Const.Situations)
            {
                var filters = new Dictionary<Filters.Value, string>
                {
                    { Filters.Value.DEVICE_TYPE, situationType }
                };

                var serSituations = await Run(() => _system.GetSituations(filters));
                var serSituation = serSituations.FirstOrDefault();

                if (serSituation == null)
                {
                    // No acknowledgement or audible alert, and no notification. The banner pops up
                    // and expands, the situation is logged, severity is 5, and the snooze
                    // intervals are 60, 300 and 600.
                    var newSituation = new NewSituation
                    {
                        Type = situationType,
                        IsAckNeeded = false,
                        AudibleLoopDelay = 0,
                        ShouldAudiblyNotify = false,
                        AudiblePlayCount = 1,
                        AutoAcknowledge = -1,
                        ShouldExpandBanner = true,
                        ShouldLog = true,
                        Name = situationType,
                        ShouldNotify = false,
                        ShouldPopupBanner = true,
                        Severity = 5,
                        SnoozeIntervals = new List<int> { 60, 300, 600 },
                        SourceDeviceId = null
                    };

                    var result = await Run(() => _system.AddSituation(newSituation));

                    if (result == Results.Value.SUCCESS)
                    {
                        // Re-queried so that the null check below reflects what the server holds
                        // after the add.
                        serSituations = await Run(() => _system.GetSituations(filters));
                        serSituation = serSituations.FirstOrDefault();
                    }
                    else
                    {
                        Log.Error($"{result}: Failed to AddSituation ({situationType})");
                    }
                }

                if (serSituation == null)
                {
                    Log.Error($"Unable to get '{situationType}' from VX, even after attempting to add it as a new Situation");
                }
            }
        }

        /// <summary>
        /// Attached in Login. CONNECTED marks the link up; ZOMBIE, NETWORK_DISCONNECTED and
        /// LICENSE_DENIED mark it down; other types leave _isOnline unchanged. ConnectionChanged
        /// fires for every event, so subscribers can receive the same value repeatedly.
        /// </summary>
        private void SystemInternalEvent(InternalEvent sdkEvent)
        {
            Log.Debug($"Received {sdkEvent.Type} sdk event");

            switch (sdkEvent.Type)
            {
                case InternalEvent.EventType.CONNECTED:
                    _isOnline = true;
                    break;

                case InternalEvent.EventType.ZOMBIE:
                case InternalEvent.EventType.NETWORK_DISCONNECTED:
                case InternalEvent.EventType.LICENSE_DENIED:
                    _isOnline = false;
                    break;

                default:
                    Log.Info($"{sdkEvent.Type}: Received unknown sdk event");
                    break;
            }

            ConnectionChanged?.Invoke(this, _isOnline);
        }
    }
}
