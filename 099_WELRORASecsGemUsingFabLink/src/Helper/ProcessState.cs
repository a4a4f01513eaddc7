namespace WELRORA.SecsGemUsingFabLink.Helper
{
    /// <summary>
    /// The equipment's process state as reported to the host (variable ProcessState, by name).
    /// Remote commands that start work are taken only in Idle or Aborted.
    /// </summary>
    public enum ProcessState
    {
        Idle,
        PrepareProcessing,
        Processing,
        Aborted,
    }
}
