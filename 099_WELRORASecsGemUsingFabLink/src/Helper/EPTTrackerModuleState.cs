/*
 * Per-module states; Idle is 0, the default value of the type.
 */
namespace WELRORA.SecsGemUsingFabLink.Helper
{
    public enum EPTTrackerModuleState
    {
        Idle,
        Busy,
        Blocked,
    }
}
