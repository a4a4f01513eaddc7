using System.Collections.Generic;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.MainContainer.Resolver
{
    /// <summary>
    /// Gives the application the services of the main module's container.
    /// </summary>
    public interface ISigmaMainResolver
    {
        /// <summary>
        /// Set by <see cref="ResolveApplicationConfigurationModule"/>.
        /// </summary>
        IApplicationConfigurationServiceUI ApplicationConfigurationServiceUI { get; }

        /// <summary>
        /// Must run first: the built container that the services come from.
        /// </summary>
        void LoadSigmaMainResolver(GenericContainerBuilder container);

        T ResolveService<T>();

        /// <summary>
        /// The software module of the id.
        /// </summary>
        IApplicationServiceUi ResolveService(ServiceIds serviceId);

        /// <summary>
        /// The service registered under the key; the parameters go to its constructor by name.
        /// </summary>
        T ResolveServiceKeyed<T>(object key, IDictionary<string, object> parameters);

        void ResolveApplicationConfigurationModule();
    }
}
