/*
 * An asynchronous contract for loading and saving the plugin's service endpoint and login
 * credentials.
 */
using OCPlugin.Services.InfoStore.Types;
using System.Threading.Tasks;

namespace OCPlugin.Services.InfoStore
{
    internal interface IInfoStoreSvc
    {
        Task<OCEndpointInfo> GetOcEndpointInfo();

        Task SetOcEndpointInfo(OCEndpointInfo info);
    }
}
