/*
 * Contract for sharing a SharedObject: the server starts with its IServiceActions, and clients
 * fetch the object by app id.
 */
using System.Threading.Tasks;
using OCCommon.Services.Remoting.Types;
using OCCommon.Services.ServiceFactory;

namespace OCCommon.Services.Remoting
{
    public interface IRemotingSvc
    {
        Task ServerStart(IServiceActions serviceActions);

        Task<SharedObject> ServerGetObject();
        
        Task<SharedObject> ClientGetObject(string appId);
    }
}
