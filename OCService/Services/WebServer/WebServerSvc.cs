/*
 * Starts and stops the OWIN self-hosted web server configured by Startup, on the port from Const.
 * The server handle is the only state. Holding it means the server is started, and disposing and
 * clearing it stops the server, so Start and Stop are idempotent and can be repeated in turn.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Microsoft.Owin.Hosting;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCService.Services.WebServer.Types;

namespace OCService.Services.WebServer
{
    internal class WebServerSvc : IWebServerSvc
    {
        #region Privates

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The handle returned by WebApp.Start. Disposing it stops listening and releases the port.
        /// </summary>
        private IDisposable _server;

        #endregion

        #region Interface

        #region IsStarted

        /// <inheritdoc />
        public bool IsStarted => _server != null;

        #endregion

        #region Start

        /// <inheritdoc />
        public async Task Start()
        {
            if (IsStarted)
            {
                Log.Info("Attempted to Start, already started");

                return;
            }

            var baseUri = string.Format(Const.BaseUriFmt, Const.WebAppPort);

            try
            {
                var tokenSrc = new System.Threading.CancellationTokenSource();
                
                // The token only keeps the start from being scheduled if it has not begun within 5
                // seconds. It cannot abort WebApp.Start once that is running.
                tokenSrc.CancelAfter(System.TimeSpan.FromSeconds(5));
                
                _server = await Task.Run(() =>
                {
                    return WebApp.Start<Startup>(baseUri);
                }, tokenSrc.Token);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while Start");
                // Rethrows after logging so that the caller, not this service, decides what a
                // failed start means.
                throw;
            }
        }
        
        #endregion

        #region Stop

        /// <inheritdoc />
        public Task Stop()
        {
            if (!IsStarted)
            {
                Log.Info("Attempted to Stop, already stopped");

                return Task.CompletedTask;
            }

            TaskExtensions.RunSync(_server.Dispose);

            // Clearing the handle is what lets a later Start run again.
            _server = null;
            
            return Task.CompletedTask;
        }

        #endregion

        #endregion
    }
}
