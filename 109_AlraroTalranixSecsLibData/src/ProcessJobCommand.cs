namespace Alraro.Talranix.SecsLib.Data
{
    /// <summary>
    /// Numbering starts at zero, unlike the control job commands, so don't cast between them.
    /// </summary>
    public enum ProcessJobCommand
    {
        Start=0,
        Abort=1,
        Stop=2,
        Cancel=3,
        Pause=4,
        Resume=5,
        /// <summary>
        /// Removes a job that is still queued.
        /// </summary>
        CreateJob=6,
        /// <summary>
        /// Checks that the job belongs to the active control job.
        /// </summary>
        MATCHUPSEND=7,
        StopJob = Stop,
        CancelJob = Cancel,
        PauseJob = Pause
    }
}
