namespace PRIDALIN.FabLink.API.GEM300.JobManagement
{
    /// <summary>
    /// Process job states (E40 PRJobState values, sent as they are). Deleting is the tool's
    /// request to remove a job. The second names are the ones other callers use for the same states.
    /// </summary>
    public enum ProcessJobState
    {
        Queued = 0,
        SettingUp = 1,
        WaitingForStart = 2,
        Processing = 3,
        ProcessComplete = 4,
        Pausing = 6,
        Paused = 7,
        Stopping = 8,
        Stopped = 9,
        Aborting = 10,
        Aborted = 11,
        Deleting = 12,

        ProcessJobQueued = Queued,
        Setup = SettingUp,
        ProcessJobCompleted = ProcessComplete,
        Complete = ProcessComplete,
        ProcessJobStopped = Stopped,
        ProcessJobAborted = Aborted,
        Failed = Aborted,
    }
}
