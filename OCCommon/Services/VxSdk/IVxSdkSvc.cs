using System;
using System.Threading.Tasks;
using OCCommon.Services.ServiceFactory;
using OCCommon.Services.VxSdk.Types;
using VxSdkNet;

namespace OCCommon.Services.VxSdk
{
    /// <summary>
    /// Service over the VX SDK client. Callers should make client calls through Run, which the
    /// service provides for use from any thread; force only forces debug output. ConnectionChanged
    /// carries the new state on connect, login and logout. LoginResult holds the result of the last
    /// Login call. CanLoginWithRole and CanAuthenticate return a flag together with an error
    /// message. CanLoginWithRole tests the "administrator" role unless another role is given.
    /// GetVxVersion has two overloads, one that takes login info and one that does not. GetData and
    /// SaveData address VX data sources by a string id and are generic in the type of the data.
    /// </summary>
    public interface IVxSdkSvc
    {
        /// <summary>
        /// On connect, login, logout
        /// </summary>
        event EventHandler<bool> ConnectionChanged;

        /// <summary>
        /// VX info
        /// </summary>
        VxInfo Info { get; }

        /// <summary>
        /// Result from last login call
        /// </summary>
        string LoginResult { get; }

        /// <summary>
        /// Is logged in to VX
        /// </summary>
        bool IsLoggedIn { get; }

        /// <summary>
        /// Allow the caller to safely use the client in a thread
        /// </summary>
        /// <typeparam name="T">Type of function</typeparam>
        /// <param name="func">Function to perform the call</param>
        /// <param name="force">Force debug output</param>
        /// <returns>Result</returns>
        Task<T> Run<T>(Func<T> func, bool force = false);

        /// <summary>
        /// Login to VX
        /// </summary>
        /// <param name="info">Login information</param>
        Task Login(VxInfo info);

        /// <summary>
        /// Logout from VX
        /// </summary>
        Task Logout();

        /// <summary>
        /// Can login with the given role
        /// </summary>
        /// <param name="info">Login info</param>
        /// <param name="role">Role to test</param>
        /// <returns>Bool and an error message if role not found</returns>
        Task<(bool, string)> CanLoginWithRole(VxInfo info, string role = "administrator");

        /// <summary>
        /// Can the credentials authenticate against VX
        /// </summary>
        /// <param name="info">Login info</param>
        /// <returns>Bool and an error message</returns>
        Task<(bool, string)> CanAuthenticate(VxInfo info);

        /// <summary>
        /// Get VX server version
        /// </summary>
        /// <param name="info">Login info</param>
        /// <returns>Version</returns>
        Task<Version> GetVxVersion(VxInfo info);

        /// <summary>
        /// Get VX server version
        /// </summary>
        /// <returns>Version</returns>
        Task<Version> GetVxVersion();

        /// <summary>
        /// Read data from VX 
        /// </summary>
        /// <typeparam name="T">Type of data object to get</typeparam>
        /// <param name="id">Data source identifier in VX</param>
        /// <returns>Data object</returns>
        Task<T> GetData<T>(string id);

        /// <summary>
        /// Get VX user
        /// </summary>
        /// <returns>User object</returns>
        Task<User> GetUser();

        /// <summary>
        /// Inject VX event
        /// </summary>
        /// <param name="newEvent">Event to inject</param>
        Task InjectEvent(VxNewEvent newEvent);

        /// <summary>
        /// Save data to VX
        /// </summary>
        /// <typeparam name="T">Data type</typeparam>
        /// <param name="id">Data source identifier in VX</param>
        /// <param name="data">Data to save</param>
        Task SaveData<T>(string id, T data);

        /// <summary>
        /// Get data source
        /// </summary>
        /// <param name="dataSourceId">Data source identifier</param>
        /// <returns>Data source</returns>
        Task<VxDataSource> GetDataSource(string dataSourceId);
        
        /// <summary>
        /// Gets the devices with unidirectional line counters.
        /// </summary>
        /// <returns>List of VX devices with analytic unidirectional line counters configured</returns>
        Task<System.Collections.Generic.IEnumerable<VxDevice>> GetDevicesWithUnidirectionalLineCounters();

        /// <summary>
        /// Gets the metadata data source for the given device id.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns>Metadata data source</returns>
        Task<VxDataSource> GetMetadataDataSource(string deviceId);
    }
}
