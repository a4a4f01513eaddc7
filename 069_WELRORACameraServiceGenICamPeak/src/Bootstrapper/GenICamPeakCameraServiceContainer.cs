using WELRORA.CameraService.GenICam.Peak.Services;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.CameraService.GenICam.Peak.Bootstrapper
{
    /// <summary>
    /// Registers the IDS peak camera service and its helpers. Each serializer resolve gives a
    /// new instance, because the facade sets up one for Xml and one for binary files.
    /// </summary>
    internal class GenICamPeakCameraServiceContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var builder = new GenericContainerBuilder();
            builder.RegisterService<SerializationServiceUi, ISerializationServiceUi>();
            builder.RegisterSingleInstanceService<GenICamPeakParameterService, IGenICamPeakParameterService>();
            builder.RegisterSingleInstanceService<GenICamPeakGpioService, IGenICamPeakGpioService>();
            builder.RegisterSingleInstanceService<GenICamPeakI2CService, IGenICamPeakI2CService>();
            builder.RegisterSingleInstanceService<GenICamPeakLutService, IGenICamPeakLutService>();
            builder.RegisterSingleInstanceService<GenICamPeakCameraService, IGenICamPeakCameraService>();
            return builder;
        }
    }
}
