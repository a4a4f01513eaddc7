/*
 * Builds the dependency container for the authorization component: each of the three concrete
 * services is registered against its interface through the builder's interceptor-enabled,
 * single-instance registration. The builder is returned before Build is called, so the caller
 * decides when to build and resolve.
 */
using WELRORA.AuthorizationService.Services;
using WELRORA.NuGet.DataSigningService.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.AuthorizationService.Bootstrapper
{
    internal interface IAuthorizationServiceContainer
    {
        GenericContainerBuilder Bootstrap();
    }

    internal class AuthorizationServiceContainer : IAuthorizationServiceContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            // AuthorizationServiceUi.Initialize calls Build on the returned builder and only then
            // resolves the registered interfaces.
            var containerBuilder = new GenericContainerBuilder();

            //RegisterEnabledInterfaceInterceptorForSingleInstanceService
            containerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<DataSigningServiceUi, IDataSigningServiceUi>();
            containerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<SerializationServiceUi, ISerializationServiceUi>();
            containerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<Services.AuthorizationService, IAuthorizationService>();

            return containerBuilder;
        }
    }
}
