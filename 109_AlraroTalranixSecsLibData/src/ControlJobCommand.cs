namespace Alraro.Talranix.SecsLib.Data
{
    /// <summary>
    /// Numbering starts at one, so a default zero is not a valid command.
    /// </summary>
    public enum ControlJobCommand
    {
        CJStart=1,
        CJPause=2,
        CJResume=3,
        CJCancel=4,
        CJDeselect=5,
        CJStop=6,
        CJAbort=7,
        CJHOQ=8,
        StartJob = CJStart,
        /// <summary>
        /// Cancels a queued control job (removes it).
        /// </summary>
        DeselectJobs = CJCancel,
        /// <summary>
        /// Returns a selected control job to the head of the queue.
        /// </summary>
        SelectloadedJobs = CJDeselect,
        HOQStop = CJStop,
        AbortJob = CJAbort,
        SetHOQ = CJHOQ
    }
}
