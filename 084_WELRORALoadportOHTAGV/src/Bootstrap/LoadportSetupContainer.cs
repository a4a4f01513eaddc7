using WELRORA.Loadport_OHT_AGV.Service;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.Loadport_OHT_AGV.Bootstrap
{
    /// <summary>
    /// The load port module's own container: the service as a single instance behind an interface
    /// interceptor. The caller builds it.
    /// </summary>
    public class LoadportSetupContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var containerBuilder = new GenericContainerBuilder();

            containerBuilder
                .RegisterEnabledInterfaceInterceptorForSingleInstanceService<LoadportOHTAGVService, ILoadportOHTAGVService>();

            return containerBuilder;
        }
    }
}
