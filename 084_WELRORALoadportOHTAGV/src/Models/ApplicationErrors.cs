namespace WELRORA.Loadport_OHT_AGV.Models
{
    /// <summary>
    /// Error numbers of LoadportException (category ExceptionLoadportProtocol).
    /// </summary>
    public enum ApplicationErrors
    {
        Unspecified = 0,
        ProtocolIssue = 1,
        ProtocolIssueNoSuchKey = 2,
        CycleNotReady = 3,
        TimeoutMovingMagazine = 4,
        MovingMagazineHadBeenCancelled = 5,
    }
}
