/*
 * Builds and returns an IoC container builder in which TouchdownPositionSensorService is
 * registered as ITouchdownPositionSensorService, so callers resolve the sensor service through the
 * interface once they build it.
 */
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.Keyence.TouchdownPositionSensor.Service;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.Keyence.TouchdownPositionSensor.Bootstrap
{
    public class PositionSensorSetupContainer : IPositionSensorSetupContainer
    {
        public WELRORA.NuGet.GenericIocContainer.GenericContainerBuilder Bootstrap()
        {
            var containerBuilder = new GenericContainerBuilder();

            // The registration call both enables interface interception and keeps a single shared
            // service instance.
            containerBuilder
                .RegisterEnabledInterfaceInterceptorForSingleInstanceService<TouchdownPositionSensorService, ITouchdownPositionSensorService>();

            return containerBuilder;
        }
    }

    public interface IPositionSensorSetupContainer
    {
        GenericContainerBuilder Bootstrap();
    }
}
