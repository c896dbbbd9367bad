/*
 * Declares only an asynchronous start and stop pair, with no state query.
 */
using System.Threading.Tasks;

namespace OCService.Services.ServiceMgr
{
    internal interface IServiceMgrSvc
    {
        Task Start();
        Task Stop();
    }
}
