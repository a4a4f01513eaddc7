/*
 * Builds a container builder with the uEye camera service and its uEye helpers registered as
 * single instances, plus the serialization UI service, and returns the builder without building
 * it.
 */
using WELRORA.CameraService.uEyeIds.Services;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.uEyeIds.Bootstrapper
{
    /// <summary>
    /// Registers the uEye camera service and its helpers; the facade builds and resolves them.
    /// </summary>
    internal class UEyeCameraServiceContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var builder = new GenericContainerBuilder();
            // Only this registration enables an interface interceptor; the uEye registrations
            // below are plain single-instance registrations.
            builder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<SerializationServiceUi, ISerializationServiceUi>();
            builder.RegisterSingleInstanceService<UEyeErrorHandlingService, IUEyeErrorHandlingService>();
            builder.RegisterSingleInstanceService<UEyeParameterService, IUEyeParameterService>();
            builder.RegisterSingleInstanceService<UEyeLutService, IUEyeLutService>();
            builder.RegisterSingleInstanceService<UEyeI2CService, IUEyeI2CService>();
            builder.RegisterSingleInstanceService<UEyeGpioService, IUEyeGpioService>();
            builder.RegisterSingleInstanceService<UEyePersistentMemoryService, IUEyePersistentMemoryService>();
            builder.RegisterSingleInstanceService<UEyeCameraService, IUEyeCameraService>();
            return builder;
        }
    }
}
