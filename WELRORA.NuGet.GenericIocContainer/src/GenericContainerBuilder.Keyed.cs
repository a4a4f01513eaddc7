using Autofac;

namespace WELRORA.NuGet.GenericIocContainer
{
    public partial class GenericContainerBuilder
    {
        /// <summary>
        /// Registers a service of which every resolve gives a new instance.
        /// </summary>
        public GenericContainerBuilder RegisterService<TImplementation, TService>()
            where TImplementation : TService
        {
            _builder.RegisterType<TImplementation>().As<TService>().InstancePerDependency();
            return this;
        }

        /// <summary>
        /// Registers one of several implementations of a service under a key, for
        /// <see cref="ResolveKeyed{T}"/>. Every resolve gives a new instance.
        /// </summary>
        public GenericContainerBuilder RegisterKeyedService<TImplementation, TService>(object key)
            where TImplementation : TService
        {
            _builder.RegisterType<TImplementation>().Keyed<TService>(key).InstancePerDependency();
            return this;
        }
    }
}
