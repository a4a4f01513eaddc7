/*
 * Hands out services from the container it is loaded with: by type, by module id, or by key with
 * constructor parameters. It also keeps the configuration reader once asked to resolve it.
 */
using System;
using System.Collections.Generic;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.MainContainer.Resolver
{
    public class SigmaMainResolver : ISigmaMainResolver
    {
        private GenericContainerBuilder _container;

        public IApplicationConfigurationServiceUI ApplicationConfigurationServiceUI { get; private set; }

        public void LoadSigmaMainResolver(GenericContainerBuilder container)
        {
            _container = container;
        }

        public T ResolveService<T>()
        {
            return Container.Resolve<T>();
        }

        public IApplicationServiceUi ResolveService(ServiceIds serviceId)
        {
            return Container.ResolveKeyed<IApplicationServiceUi>(serviceId);
        }

        public T ResolveServiceKeyed<T>(object key, IDictionary<string, object> parameters)
        {
            return Container.ResolveKeyed<T>(key, parameters);
        }

        public void ResolveApplicationConfigurationModule()
        {
            // ApplicationConfigurationServiceUI stays null until this runs; each call resolves the
            // reader again and overwrites the property.
            ApplicationConfigurationServiceUI = Container.Resolve<IApplicationConfigurationServiceUI>();
        }

        /// <summary>
        /// Every resolve goes through this property, so a call made before LoadSigmaMainResolver
        /// fails with this message rather than a NullReferenceException.
        /// </summary>
        private GenericContainerBuilder Container =>
            _container ?? throw new InvalidOperationException($"{nameof(LoadSigmaMainResolver)} must be called before services are resolved.");
    }
}
