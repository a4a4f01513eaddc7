using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Settings of the mock leadframe workholder (ServiceIds.MockLeadframeWorkholder). The mock
    /// takes its strip positions from the loading algorithm; nothing is configured yet.
    /// </summary>
    public class MockLeadframeWorkholderSettings : BindableBase
    {
    }
}
