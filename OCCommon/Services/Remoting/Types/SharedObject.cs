/*
 * Remotable holder of one IServiceActions. As a MarshalByRefObject it stays in the server process
 * and clients reach it through proxies, and its null lease keeps those proxies from expiring.
 */
using System;

namespace OCCommon.Services.Remoting.Types
{
    public class SharedObject : MarshalByRefObject
    {
        public IServiceActions ServiceActions { get; }

        public SharedObject(IServiceActions serviceActions)
        {
            ServiceActions = serviceActions;
        }

        //  Infinite lifetime
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
