using PRIDALIN.FabLink.VFLCommunication;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>S7 process programs (recipes) between the host and the bond tester.</summary>
    public interface ISecsGemUsingFablinkProcessProgramManagementService
    {
        void InitializeSecsGemUsingFablinkProcessProgramManagementService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        void UploadRecipeToSecsGemHost();
    }
}
