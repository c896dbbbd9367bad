/*
 * Prism module that registers the shared services in the dependency container and, when
 * constructed, adds a process-wide TLS certificate check. The check covers only HTTPS calls made
 * through ServicePointManager after the constructor has run; Prism calls RegisterTypes before
 * OnInitialized, which only logs.
 */
using System.Net;
using System.Net.Security;
using NLog;
using OCCommon.Services.Crypto;
using OCCommon.Services.Rtsp;
using OCCommon.Services.Remoting;
using OCCommon.Services.ServiceFactory;
using OCCommon.Services.VxSdk;
using Prism.Ioc;
using Prism.Modularity;

namespace OCCommon
{
    public class CommonModule : IModule
    {
        #region Constructors

            public CommonModule()
            {
                // Accept only server certificates without SSL errors
                ServicePointManager.ServerCertificateValidationCallback += (
                    sender,
                    cert,
                    chain,
                    sslPolicyErrors) =>
                { 
                    return sslPolicyErrors == SslPolicyErrors.None;
                };
            }
        
        #endregion Constructors

        #region Implements IModule

            public void OnInitialized(IContainerProvider containerProvider)
            {
                Log.Debug("CommonModule - OnInitialized");
            }

            /// <summary>
            /// All singletons belong in the Common Module.
            /// </summary>
            /// <param name="containerRegistry"></param>
            public void RegisterTypes(IContainerRegistry containerRegistry)
            {
                // RegisterSingleton hands every resolver the same instance, while the plain
                // Register for IRtspSvc gives each resolve a new RtspSvc.
                containerRegistry.RegisterSingleton<IRemotingSvc, RemotingSvc>();
                containerRegistry.RegisterSingleton<ICryptoSvc, CryptoSvc>();
                containerRegistry.RegisterSingleton<IVxSdkSvc, VxSdkSvc>();
                containerRegistry.RegisterSingleton<IServiceFactorySvc, ServiceFactorySvc>();
                containerRegistry.Register<IRtspSvc, RtspSvc>();
            }
        
        #endregion Implements IModule
        
        #region Member Data

            private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion Member Data
    }
}
