namespace WELRORA.SecsGemUsingFabLink.Helper
{
    /// <summary>The kind of task a busy module works on (E116 task type).</summary>
    public enum EPTTrackerModuleTaskType
    {
        Unspecified,
        Process,
        Support,
        Equipment,
        Maintenance,
        Waiting,
    }
}
