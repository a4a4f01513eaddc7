using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.Base
{
    /// <summary>
    /// Error codes of the SigmaTek PLC link, sent as integers with ErrorCategory.SigmaTek; add new
    /// members at the end so existing codes keep their values.
    /// </summary>
    [ErrorCategory(ErrorCategory.SigmaTek)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        AccessDenied,
        AddressNotYetResolved,
        BatteryNotOk,
        CannotCreateRefreshList,
        CannotGetCpuStatus,
        CannotGetOnline,
        LeadframeLoaderIsInManualMode,
        NoNetworkAdapterConfigured,
        ObjectNotFound,
        OcbNumError,
        PLCNotConnected,
        PLCReportedError,
        PLCSwitchedOff,
        PlcNotRunningExpectedVersion,
        PlcNotYetConfigured,
        ReadError,
        Supply24VNotOk,
        WriteError,
        WrongApplicationName,
    }
}
