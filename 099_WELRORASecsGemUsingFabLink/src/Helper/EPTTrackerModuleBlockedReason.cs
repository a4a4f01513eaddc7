/*
 * Blocked-reason values for a module; Unknown is 0 and so the default.
 */
namespace WELRORA.SecsGemUsingFabLink.Helper
{
    public enum EPTTrackerModuleBlockedReason
    {
        Unknown,
        SafetyThreshold,
        ErrorCondition,
        ParametricException,
        Aborted,
        Paused,

    }
}
