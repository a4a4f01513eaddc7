/*
 * Numbers the leadframe loader's failures so that each can be passed on as a plain integer, tagged
 * with the category given by the attribute.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Error codes of the Sigmatek leadframe loader, sent as integers with
    /// ErrorCategory.ApplicationLevel10 (see LeadframeLoaderException); add new members at the end.
    /// </summary>
    [ErrorCategory(ErrorCategory.ApplicationLevel10)]
    public enum ApplicationErrors
    {
        /// <summary>
        /// Only this member has an explicit value and the rest count up from it in declaration
        /// order, so Alarm is 1 and WrongLeadframeSelected is 32; sorting or inserting members
        /// would renumber every code after that point.
        /// </summary>
        Unspecified = 0,
        Alarm,
        BusyInitializing,
        CannotFindServer,
        ConfigurationError,
        FailedToPullInTheLeadframe,
        ForkIsNotDown,
        LeadframeLoaderIsInManualMode,
        LeadframeLoaderNotReadForLoading,
        LeadframeLoaderShouldBeStartedFirst,
        LeadframeParametersNotFound,
        LeadframeSlotNumberNotValid,
        LoadportNotReadForLoading,
        LoadportNotReadForUnloading,
        MagazineNameNotSpecified,
        MagazineParametersNotFound,
        MagazinePresent,
        MustBeHomedFirst,
        NoLeadframeTypeSelected,
        NoLeadframesDefined,
        NoMagazineLoaded,
        NoMagazinePresent,
        NoServers,
        PeripheralDoesNotSupportStoringFiles,
        ProblemWithPressuredAir,
        RemoveMagazinePriorToHoming,
        SlotProcessingFailed,
        TimeoutEjectingMagazine,
        /// <summary>
        /// The three busy-flag timeouts are 28 to 30.
        /// </summary>
        TimeoutWhileWaitingForActionBusyFlag,
        TimeoutWhileWaitingForClearBusyFlag,
        TimeoutWhileWaitingForCommandBusyFlag,
        TimeoutWhileWaitingSystemStopping,
        WrongLeadframeSelected,
    }
}
