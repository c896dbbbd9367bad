namespace OCCommon.Services.ServiceFactory
{
    /// <summary>
    /// Injectable service to resolve other services
    /// </summary>
    public interface IServiceFactorySvc
    {
        /// <summary>
        /// Resolve the service for the given type
        /// </summary>
        /// <typeparam name="T">Data type of service</typeparam>
        /// <returns>Instance of service</returns>
        T Resolve<T>();
    }
}
