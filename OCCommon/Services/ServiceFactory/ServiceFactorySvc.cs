/*
 * Resolve<T> returns whatever the injected Unity container produces for T, and fails as the
 * container does.
 */
using Unity;

namespace OCCommon.Services.ServiceFactory
{
    internal class ServiceFactorySvc : IServiceFactorySvc
    {
        private readonly IUnityContainer _unity;

        public ServiceFactorySvc(IUnityContainer unity)
        {
            _unity = unity;
        }
        
        public T Resolve<T>()
        {
            return _unity.Resolve<T>();
        }
    }
}
