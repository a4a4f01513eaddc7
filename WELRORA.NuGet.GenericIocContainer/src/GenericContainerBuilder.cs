using System;
using System.Collections.Generic;
using Autofac;
using Autofac.Builder;
using WELRORA.NuGet.GenericIocContainer.Helper;
using WELRORA.NuGet.GenericIocContainer.Services;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.GenericIocContainer
{
    /// <summary>
    /// Container of a module's services, on Autofac. A module registers its services, calls
    /// <see cref="Build"/> once, and then resolves. Every container holds the main logger and the
    /// main exception handler; the "Enabled...Interceptor" registrations put both in front of the
    /// registered service: an interface proxy intercepts every member of the service interface, a
    /// class proxy every virtual member of the class.
    /// </summary>
    public partial class GenericContainerBuilder
    {
        private readonly ContainerBuilder _builder = new ContainerBuilder();
        private IContainer _container;

        public GenericContainerBuilder()
        {
            _builder.RegisterType<MainLoggerInterceptor>().As<IMainLoggerInterceptor>().SingleInstance();
            _builder.RegisterType<MainExceptionHandlerInterceptor>().As<IMainExceptionHandlerInterceptor>().SingleInstance();
        }

        public GenericContainerBuilder RegisterSingleInstanceService<TImplementation, TService>()
            where TImplementation : TService
        {
            _builder.RegisterType<TImplementation>().As<TService>().SingleInstance();
            return this;
        }

        public GenericContainerBuilder RegisterEnabledInterfaceInterceptorForSingleInstanceService<TImplementation, TService>()
            where TImplementation : TService
        {
            _builder.RegisterType(typeof(TImplementation)).As<TService>().SingleInstance()
                .OnActivating(e => e.ReplaceInstance(InterceptionService.CreateInterfaceProxy(typeof(TService), e.Instance, e.Context)));
            return this;
        }

        public GenericContainerBuilder RegisterEnabledClassInterceptorForSingleInstanceService<TImplementation, TService>()
            where TImplementation : TService
        {
            RegisterClassProxy(typeof(TImplementation)).As<TService>().SingleInstance();
            return this;
        }

        public GenericContainerBuilder RegisterEnabledClassInterceptorForSingleInstanceClass<TImplementation>()
        {
            RegisterClassProxy(typeof(TImplementation)).As<TImplementation>().SingleInstance();
            return this;
        }

        /// <summary>
        /// Each <see cref="Resolve{T}"/> runs in a lifetime of its own, so every call gets a new
        /// instance.
        /// </summary>
        public GenericContainerBuilder RegisterEnabledClassInterceptorForPerLifeTimeInstanceClass<TImplementation>()
        {
            RegisterClassProxy(typeof(TImplementation)).As<TImplementation>().InstancePerLifetimeScope();
            return this;
        }

        /// <summary>
        /// Ends the registrations; can be called once.
        /// </summary>
        public void Build()
        {
            _container = _builder.Build();
        }

        /// <summary>
        /// Resolves a registered service. Parameters are matched to constructor parameters by name.
        /// </summary>
        public T Resolve<T>(IDictionary<string, object> parameters = null)
        {
            return Container.BeginLifetimeScope().Resolve<T>(ParameterHelper.ToNamedParameters(parameters));
        }

        /// <summary>
        /// Resolves the service registered under the key. Parameters are matched to constructor
        /// parameters by name.
        /// </summary>
        public T ResolveKeyed<T>(object key, IDictionary<string, object> parameters = null)
        {
            return Container.BeginLifetimeScope().ResolveKeyed<T>(key, ParameterHelper.ToNamedParameters(parameters));
        }

        private IContainer Container =>
            _container ?? throw new InvalidOperationException("Build must be called before services are resolved.");

        private IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle> RegisterClassProxy(Type implementation)
        {
            return _builder.RegisterType(InterceptionService.ClassProxyType(implementation))
                .WithParameter(InterceptionService.InterceptorsParameter);
        }
    }
}
