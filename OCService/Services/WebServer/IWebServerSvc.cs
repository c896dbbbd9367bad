/*
 * Declares asynchronous start and stop, plus an IsStarted flag reporting state.
 */
using System.Threading.Tasks;

namespace OCService.Services.WebServer
{
    internal interface IWebServerSvc
    {
        bool IsStarted { get; }
        Task Start();
        Task Stop();
    }
}
