/*
 * Prepares, but does not build, the dependency registrations for the SecsGem-over-FabLink
 * services. Bootstrap creates a fresh GenericContainerBuilder, chains eleven calls to
 * RegisterEnabledInterfaceInterceptorForSingleInstanceService on it and hands the builder back.
 * Each call to Bootstrap yields a separate builder, so registrations never pile up across calls.
 * Building the container from the returned builder is left to the caller.
 */
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SecsGemUsingFabLink.Services;

namespace WELRORA.SecsGemUsingFabLink.Bootstrap
{
    public interface ISecsGemUsingFablinkSetupContainer
    {
        GenericContainerBuilder Bootstrap();
    }

    public class SecsGemUsingFablinkSetupContainer : ISecsGemUsingFablinkSetupContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var builder = new GenericContainerBuilder();
            // Type arguments go implementation first and interface second. A new service is
            // registered only if it gets its own call in this chain.
            builder
                  .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkCarrierManagementService, ISecsGemUsingFablinkCarrierManagementService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkCommunicationClientService, ISecsGemUsingFablinkCommunicationClientService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkControlJobService, ISecsGemUsingFablinkControlJobService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkEquipmentPerformanceTrackingService, ISecsGemUsingFablinkEquipmentPerformanceTrackingService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkObjectService, ISecsGemUsingFablinkObjectService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkProcessJobService, ISecsGemUsingFablinkProcessJobService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkProcessProgramManagementService, ISecsGemUsingFablinkProcessProgramManagementService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkService, ISecsGemUsingFablinkService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkSubstrateTrackingService, ISecsGemUsingFablinkSubstrateTrackingService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkTerminalService, ISecsGemUsingFablinkTerminalService>()
            .RegisterEnabledInterfaceInterceptorForSingleInstanceService<SecsGemUsingFablinkWaferLoaderRemoteHostService, ISecsGemUsingFablinkWaferLoaderRemoteHostService>()
            ;
            // The method returns the builder the chain started on; the chain's own result is not
            // used.
            return builder;
        }
    }
}
