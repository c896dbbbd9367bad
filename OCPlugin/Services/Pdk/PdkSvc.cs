/*
 * Bridges to the plugin host. The constructor fetches the overlay and IOCCHostSerenity services
 * once when Utils.PluginHost is set; each method checks IsPlugin again and returns null or a
 * completed task without touching the host when it is not.
 */
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Pelco.Phoenix.PluginHostInterfaces;
using OCPlugin.Types;

namespace OCPlugin.Services.Pdk
{
    internal class PdkSvc : IPdkSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private IOCCHostOverlay _overlay;
        private IOCCHostSerenity _serenity;

        public PdkSvc()
        {
            if (!Utils.IsPlugin)
            {
                return;
            }

            _overlay = Utils.PluginHost.GetService<IOCCHostOverlay>();
            _serenity = Utils.PluginHost.GetService<IOCCHostSerenity>();
        }

        public Task<SystemInfo> GetSystemInfo()
        {
            if (!Utils.IsPlugin)
            {
                return Task.FromResult<SystemInfo>(null);
            }

            var baseUri = _serenity.GetBaseURI().Trim(' ', '/');
            return Task.FromResult(_serenity.GetConnectedSystems()
                .FirstOrDefault(s => baseUri.Contains(s.BaseURI.Trim(' ', '/'))));
        }

        public Task RequestClose()
        {
            if (!Utils.IsPlugin)
            {
                return Task.CompletedTask;
            }

            Utils.PluginHost.RequestClose();
            return Task.CompletedTask;
        }
    }
}
