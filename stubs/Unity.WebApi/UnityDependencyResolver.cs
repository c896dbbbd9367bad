// Stands for Unity.WebApi: Web API's dependency resolver over a Unity container (controllers built by Unity,
// a child container per request scope).
using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;

namespace Unity.WebApi
{
    public class UnityDependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer _container;

        public UnityDependencyResolver(IUnityContainer container) => _container = container;

        public object GetService(Type serviceType)
        {
            if ((serviceType.IsInterface || serviceType.IsAbstract) && !_container.IsRegistered(serviceType)) return null;
            try { return _container.Resolve(serviceType); }
            catch (ResolutionFailedException) { return null; }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try { return _container.ResolveAll(serviceType); }
            catch (ResolutionFailedException) { return new object[0]; }
        }

        public IDependencyScope BeginScope() => new UnityDependencyResolver(_container.CreateChildContainer());

        public void Dispose() => _container.Dispose();
    }
}
