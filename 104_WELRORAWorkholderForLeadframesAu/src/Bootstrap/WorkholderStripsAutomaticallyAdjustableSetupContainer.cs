using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.WorkholderForLeadframesAutoAdjustable.Services;

namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Bootstrap
{
    /// <summary>
    /// Registers the serializer, the digital I/O service and the workholder service as single
    /// instances behind logging and exception-handling interceptors; the facade resolves each once
    /// after Build.
    /// </summary>
    internal class WorkholderStripsAutomaticallyAdjustableSetupContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var genericContainerBuilder = new GenericContainerBuilder();
            genericContainerBuilder.RegisterSingleInstanceService<SerializationServiceUi, ISerializationServiceUi>();
            genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<AutoAdjustableWorkholderDigitalIoService, IAutoAdjustableWorkholderDigitalIoService>();
            genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<AutoAdjustableWorkholderService, IAutoAdjustableWorkholderService>();
            return genericContainerBuilder;
        }
    }
}
