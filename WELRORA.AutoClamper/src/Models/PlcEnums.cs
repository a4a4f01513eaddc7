namespace WELRORA.AutoClamper.Models
{
    /// <summary>
    /// How severe a PLC error is.
    /// </summary>
    public enum PlcErrorTypes
    {
        Critical,
        Error,
        Warning,
        Information,
    }

    /// <summary>
    /// The report type byte of the protocol's ReportError event: an error became active (OnEntry),
    /// went away (OnExit) or was answered (OnYes ... OnReset).
    /// </summary>
    public enum PlcErrorReportType : byte
    {
        Activated = 0,
        Deactivated = 1,
        Yes = 25,
        No = 26,
        Abort = 27,
        Ignore = 28,
        Reset = 29,
    }

    /// <summary>
    /// The level byte of the protocol's Log event.
    /// </summary>
    public enum PlcLogLevels : byte
    {
        Critical,
        Error,
        Warning,
        Information,
        Debug,
    }
}
