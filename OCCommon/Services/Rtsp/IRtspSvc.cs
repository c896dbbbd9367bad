using System;
using System.Threading.Tasks;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCCommon.Services.Rtsp.Types;
using OCCommon.Services.ServiceFactory;

namespace OCCommon.Services.Rtsp
{
    /// <summary>
    /// Rtsp metadata from VideoXpert 
    /// </summary>
    public interface IRtspSvc
    {
        /// <summary>
        /// IsReceiving event. Bool is true while metadata is being received
        /// </summary>
        event EventHandler<bool> IsReceiving;

        /// <summary>
        /// Event handler for metadata received
        /// </summary>
        event EventHandler<LineMetadata[]> MetaReceived;

        /// <summary>
        /// Is the server started
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Start the service
        /// </summary>
        /// <param name="info">Rtsp endpoint information</param>
        /// <returns>Task</returns>
        Task Start(RtspEndpointInfo info);

        /// <summary>
        /// Stop the service
        /// </summary>
        /// <returns>Task</returns>
        Task Stop();
    }
}
