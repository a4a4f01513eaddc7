/*
 * The three modules used as keys of EptTrackerModuleStateList.
 */
namespace WELRORA.SecsGemUsingFabLink.Helper
{
    public enum EPTTrackerModule
    {
        LoadingModuleEPTTracker,
        TestingModuleEPTTracker,
        UnloadingModuleEPTTracker,
    }
}
