/*
 * Creates a container builder that registers the automation data service as one shared instance
 * behind IAutomationDataService, with interface interception enabled.
 */
using WELRORA.AutomationDataService.Services;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.AutomationDataService.Bootstrapper
{
    public class AutomationDataServiceContainer : IAutomationDataServiceContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            GenericContainerBuilder container = new GenericContainerBuilder();
            container.RegisterEnabledInterfaceInterceptorForSingleInstanceService<Services.AutomationDataService, IAutomationDataService>();

            // Returned unbuilt; callers call Build before Resolve.
            return container;
        }
    }
}
