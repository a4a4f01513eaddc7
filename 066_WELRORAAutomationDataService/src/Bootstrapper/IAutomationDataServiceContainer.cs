/*
 * Contract for producing the unbuilt container builder for the automation data service.
 */
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.AutomationDataService.Bootstrapper
{
    public interface IAutomationDataServiceContainer
    {
        GenericContainerBuilder Bootstrap();
    }
}
