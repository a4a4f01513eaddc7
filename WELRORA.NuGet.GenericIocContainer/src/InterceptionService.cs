using System;
using Autofac;
using Autofac.Core;
using Castle.DynamicProxy;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.GenericIocContainer.Services
{
    /// <summary>
    /// Builds the Castle proxies that put the main logger and the main exception handler in front
    /// of a service. The logger comes first, so a call is logged before the handler runs it.
    /// </summary>
    internal static class InterceptionService
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        /// <summary>
        /// Fills the interceptor array that every class proxy constructor takes first.
        /// </summary>
        internal static readonly Parameter InterceptorsParameter = new ResolvedParameter(
            (parameter, context) => parameter.ParameterType == typeof(IInterceptor[]),
            (parameter, context) => Interceptors(context));

        internal static object CreateInterfaceProxy(Type serviceInterface, object target, IComponentContext context)
        {
            return Generator.CreateInterfaceProxyWithTarget(serviceInterface, target, Interceptors(context));
        }

        internal static Type ClassProxyType(Type implementation)
        {
            return Generator.ProxyBuilder.CreateClassProxyType(implementation, Type.EmptyTypes, ProxyGenerationOptions.Default);
        }

        private static IInterceptor[] Interceptors(IComponentContext context)
        {
            return new IInterceptor[]
            {
                context.Resolve<IMainLoggerInterceptor>(),
                context.Resolve<IMainExceptionHandlerInterceptor>()
            };
        }
    }
}
