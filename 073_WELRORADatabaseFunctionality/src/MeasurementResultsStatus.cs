namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// The status of a sample in the exported data structure ("Sample_Status"): still running, or
    /// stopped by a pass/fail counter warning that asks for a warning or counts as a fail.
    /// </summary>
    public enum MeasurementResultsStatus
    {
        Busy,
        Warning,
        Fail,
    }
}
