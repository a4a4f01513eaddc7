/*
 * States a carrier's slot map passes through; NotRead is 0 and so is the default value.
 */
namespace WELRORA.SecsGemUsingFabLink.Helper
{
    public enum CarrierManagementSlotMapState
    {
        NotRead,
        WaitingForHost,
        VerificationOk,
        VerificationFailed,
        VerificationSkipped,
        VerificationErrorNotVerified,
    }
}
