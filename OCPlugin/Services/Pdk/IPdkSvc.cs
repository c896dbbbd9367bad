/*
 * Asynchronous access to the host's system info and a way to ask the host to close.
 */
using Pelco.Phoenix.PluginHostInterfaces;
using System.Threading.Tasks;

namespace OCPlugin.Services.Pdk
{
    internal interface IPdkSvc
    {
        Task<SystemInfo> GetSystemInfo();

        Task RequestClose();
    }
}
