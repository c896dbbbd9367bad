/*
 * Declares a startable, stoppable service, reporting state through IsStarted, that also accepts
 * camera model data synchronously.
 */
using OCService.Services.RtspMgr.Types;
using System.Threading.Tasks;

namespace OCService.Services.RtspMgr
{
    internal interface IRtspMgrSvc
    {
        bool IsStarted { get; }
        Task Start();
        Task Stop();

        void AddCamera(CameraModelData cameraData);
    }
}
