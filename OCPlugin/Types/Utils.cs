/*
 * Static helpers shared across the plugin. PluginHost holds the host interface, and IsPlugin,
 * which other services check before touching the host, reports whether it is set. ColorFromLong
 * unpacks a packed 32-bit ARGB value, and TryLogin ends any current API session before starting a
 * new one from the endpoint and credentials stored in the info store.
 */
using NLog;
using OCCommon.Extensions;
using OCPlugin.Services.InfoStore;
using OCPlugin.Services.OCApi;
using OCPlugin.Services.OCApi.Types;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Media;
using LoginReq = OCCommon.Services.WebServer.Types.Requests.LoginReq;

namespace OCPlugin.Types
{
    internal static class Utils
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static Pelco.Phoenix.PluginHostInterfaces.IHost PluginHost { get; set; }

        public static bool IsPlugin => PluginHost != null;

        public static string BaseDir()
        {
            return Path.GetDirectoryName(GetExecutingAssembly().Location);
        }

        public static Assembly GetExecutingAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        public static Color ColorFromLong(long colorValue)
        {
            // Alpha comes from bits 24-31, red from 16-23, green from 8-15 and blue from 0-7, so
            // 0x80FF8000 gives A=0x80, R=0xFF, G=0x80, B=0x00; the byte casts drop anything above
            // bit 31.
            return Color.FromArgb(
                (byte)(colorValue >> 24),
                (byte)((colorValue & 0xFF0000) >> 16),
                (byte)((colorValue & 0xFF00) >> 8),
                (byte)(colorValue & 0xFF));
        }

        public static async Task<bool> TryLogin(IInfoStoreSvc infoStore, IOCApiSvc ocApi)
        {
            bool success = false;
            // Start ignores calls while a session exists, so stopping first makes the login use
            // the current stored settings.
            await ocApi.Stop();

            var persistedInfo = await infoStore.GetOcEndpointInfo();
            // A null or invalid record returns false, with the previous session already stopped.
            if (persistedInfo is {IsValid: true})
            {
                var applyingInfo = new OCEndpointInfo
                {
                    Host = persistedInfo.Host,
                    Port = persistedInfo.Port,
                };

                var req = new LoginReq();
                // A valid stored token is used in preference; otherwise username and password are
                // sent.
                if (persistedInfo.AuthValid)
                {
                    req.AuthToken = persistedInfo.AuthToken;
                }
                else
                {
                    req.Username = persistedInfo.Username;
                    req.Password = persistedInfo.Password;
                }

                await ocApi.Start(applyingInfo, req);

                // Start returns no result, so success is read back from IsStarted.
                success = ocApi.IsStarted;
            }

            return success;
        }
    }
}
