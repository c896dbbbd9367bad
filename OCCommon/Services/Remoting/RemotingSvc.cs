/*
 * Publishes one SharedObject on a named IPC channel so other processes can reach the same
 * IServiceActions, and lets a client process fetch a proxy to it. The server side keeps its
 * channel and object in two fields and exposes the object under a fixed URI. The client connects
 * to the URL made from the server's port name and that URI. ServerGetObject returns null until
 * ServerStart has set the channel.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading.Tasks;
using OCCommon.Services.Remoting.Types;

namespace OCCommon.Services.Remoting
{
    internal class RemotingSvc : IRemotingSvc
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// RegisterChannel uses this as both the channel name and the IPC port name. It is
        /// therefore the host part of the hard-coded client URL in ClientGetObject, and the two
        /// must stay equal.
        /// </summary>
        private const string IpcServerChannel = "OCCommon.Services.Remoting";
        private const string IpcServerUri = "RemotingSvc";
        
        private IpcChannel _serverIpc;
        private SharedObject _serverSharedObject;

        /// <summary>
        /// This is true only when the channel lookup in ServerStart returned a channel. A failed
        /// start clears both fields, so it reads false again.
        /// </summary>
        private bool IsServerStarted => _serverIpc != null;

        public RemotingSvc() {}
        
        public Task ServerStart(IServiceActions serviceActions)
        {
            //  Sanity
            if (IsServerStarted)
            {
                Log.Info("Attempted to ServerStart, but already started");
                return Task.CompletedTask;
            }
            
            try
            {
                _serverSharedObject = new SharedObject(serviceActions);
                RegisterChannel(IpcServerChannel);
                _serverIpc = ChannelServices.GetChannel(IpcServerChannel) as IpcChannel;
                // The existing instance is published rather than a type, so every client proxy
                // reaches this one object and the IServiceActions it was built with.
                RemotingServices.Marshal(_serverSharedObject, IpcServerUri, typeof(SharedObject));
                Log.Debug("Successfully executed ServerStart");
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while ServerStart");
                _serverIpc = null;
                _serverSharedObject = null;
            }
            
            return Task.CompletedTask;
        }

        public Task<SharedObject> ServerGetObject()
        {
            SharedObject ret = null;
            if (!IsServerStarted)
            {
                Log.Info("Attempted to ServerGetObject, but not started");
                return Task.FromResult(ret);
            }

            ret = _serverSharedObject;
            return Task.FromResult(ret);
        }

        public async Task<SharedObject> ClientGetObject(string appId)
        {
            SharedObject sharedObject = null;

            try
            {
                RegisterChannel(appId);
                // This only creates a proxy and does not contact the server. The Init call below
                // is the first remote call, so that is where an unreachable server turns into a
                // caught exception and a null result.
                sharedObject = Activator.GetObject(typeof(SharedObject), "ipc://OCCommon.Services.Remoting/RemotingSvc") as SharedObject;
                if (sharedObject != null)
                    await Task.Run(sharedObject.ServiceActions.Init);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while ClientGetObject");
                sharedObject = null;
            }

            return sharedObject;
        }
        
        private void RegisterChannel(string name)
        {
            try
            {
                // Registration is skipped when a channel of that name exists, so repeated starts
                // or client lookups reuse it instead of failing on a duplicate name.
                if (ChannelServices.GetChannel(name) == null)
                {
                    // Translates the well-known world SID into its account name, which
                    // authorizedGroup takes, so the name matches whatever language the system
                    // uses.
                    var securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    var account = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;

                    var p = new Hashtable
                            {
                                { "name", name },
                                { "portName", name },
                                { "authorizedGroup", account.Value }
                            };

                    var clientProvider = new BinaryClientFormatterSinkProvider();
                    var serverProvider = new BinaryServerFormatterSinkProvider {TypeFilterLevel = TypeFilterLevel.Low};
                    var serverChannel = new IpcChannel(p, clientProvider, serverProvider);
                    ChannelServices.RegisterChannel(serverChannel, false);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged. Callers see them later as GetChannel returning null or
                // as a failing remote call.
                Log.Error(e, "Threw while register channel: " + name);
            }
        }
    }
}
