using WELRORA.UtilsManaged;

namespace WELRORA.LeadframeIndexerWithSigmatek
{
    /// <summary>
    /// Error codes of the leadframe indexer on a SigmaTek PLC, sent as integers with
    /// ErrorCategory.WELRORA_LeadframeHandlingModuleWithSigmatek; add new members at the end.
    /// </summary>
    [ErrorCategory(ErrorCategory.WELRORA_LeadframeHandlingModuleWithSigmatek)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        TimeoutWhileWaitingForAxisState,
    }
}
