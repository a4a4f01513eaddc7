/*
 * Returns the builder unbuilt, so the caller builds the container and resolves services from it.
 * Camera services are looked up by their CameraManagementApiType key, and light services by
 * interface alone.
 */
using WELRORA.CameraManagementService.Services;
using WELRORA.CameraService.GenICam.Peak.ServiceUI;
using WELRORA.CameraService.uEyeIds.ServiceUI;
using WELRORA.Lights.DimmableLight.ServiceUI;
using WELRORA.Lights.DimmableLightDriver.ServiceUI;
using WELRORA.Lights.OnOffLight.ServiceUI;
using WELRORA.Mock.CameraService.ServiceUI;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.CameraManagementService.Bootstrapper
{
    /// <summary>
    /// Registers the management service, one camera service per API type (Generic is the mock
    /// camera) and the lights. Every camera and light resolved is a new instance.
    /// </summary>
    internal class CameraManagementServiceContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var builder = new GenericContainerBuilder();
            // Registered as a single instance, so every resolve of ICameraManagementService gets
            // the same management service object.
            builder.RegisterSingleInstanceService<Services.CameraManagementService, ICameraManagementService>();
            // The key is what a lookup by API type matches, so each new API type needs its own
            // keyed registration here.
            builder.RegisterKeyedService<MockCameraServiceUi, ICameraServiceUi>(CameraManagementApiType.Generic);
            builder.RegisterKeyedService<UEyeCameraServiceUi, ICameraServiceUi>(CameraManagementApiType.IdsUEye);
            builder.RegisterKeyedService<GenICamPeakCameraServiceUi, ICameraServiceUi>(CameraManagementApiType.IdsPeak);
            // These have no key, so each light interface maps to exactly one implementation.
            builder.RegisterService<I2CLedDriverServiceUi, II2CLedDriverServiceUi>();
            builder.RegisterService<I2CDimmableLightServiceUi, II2CDimmableLightServiceUi>();
            builder.RegisterService<OnOffLightServiceUi, IOnOffLightServiceUi>();
            return builder;
        }
    }
}
