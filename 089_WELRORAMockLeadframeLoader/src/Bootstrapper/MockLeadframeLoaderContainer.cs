using WELRORA.Mock.LeadframeLoader.Interfaces;
using WELRORA.Mock.LeadframeLoader.Services;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.Mock.LeadframeLoader.Bootstrapper
{
    /// <summary>
    /// Registers the serializer, the mock loader and its parameter service as single instances;
    /// the facade resolves each once after Build.
    /// </summary>
    internal class MockLeadframeLoaderContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var genericContainerBuilder = new GenericContainerBuilder();
            genericContainerBuilder.RegisterSingleInstanceService<SerializationServiceUi, ISerializationServiceUi>();
            genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<MockLeadframeLoaderParameterService, IMockLeadframeLoaderParameterService>();
            genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<MockLeadframeLoaderService, IMockLeadframeLoaderService>();
            return genericContainerBuilder;
        }
    }
}
