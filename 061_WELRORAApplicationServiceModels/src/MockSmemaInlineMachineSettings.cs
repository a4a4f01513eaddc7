using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// Settings of the mock SMEMA inline machine (ServiceIds.MockSmemaInlineMachine). The mock
    /// hands boards on as soon as the signals allow; nothing is configured yet.
    /// </summary>
    public class MockSmemaInlineMachineSettings : BindableBase
    {
    }
}
