/*
 * Gives every failure of loading or unloading a substrate a fixed code from 1 to 29; the attribute
 * on the enum files all of them under the SubstrateLoading category.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Error codes of substrate (wafer, leadframe) loading and unloading, category SubstrateLoading.
    /// </summary>
    [ErrorCategory(ErrorCategory.SubstrateLoading)]
    public enum SubstrateLoadingErrors
    {
        /// <summary>
        /// Each value is written out, so reordering these names or inserting a new one between them
        /// leaves every existing code unchanged.
        /// </summary>
        BarcodeMatchingProblem = 1,
        BypassedCleanerUp = 2,
        CannotGiveControlToWaferLoader = 3,
        CannotUseBarcodeAsSubstomapId = 4,
        CleanerNotUp = 5,
        CriticelMemoryUsage = 6,
        DetectedWaferOnTable = 7,
        LeadframeLoadingAlgorithmIsNull = 8,
        LoaderIOStatusMayBeWrong = 9,
        MachineNotAtUnloadPos = 10,
        MaskClampingFailed = 11,
        MustBeAtLoadUnloadPositionForTheRobotLoader = 12,
        NO_BARCODE_FOUND_IN_STRIP = 13,
        NoSubstratePresent = 14,
        NoVacuumOnWaferLiftingPins = 15,
        NoWaferTableConfigured = 16,
        NoWafertableConfigured = 17,
        NotAtPusherPosition = 18,
        PushersNotUp = 19,
        TesterNotInBackPushPosition = 20,
        TesterNotInLoadPosition = 21,
        UNABLE_TO_MOVE_TO_WAFER_LOAD_POSITION = 22,
        VacuumOnWaferLiftingPinsMissing = 23,
        WaferCleanerNotUp = 24,
        WaferIdVerificationOrRetrievalError = 25,
        WaferPusherNotDown = 26,
        WarningBypassedCleanerCheck = 27,
        WarningMemoryUsage = 28,
        /// <summary>
        /// 29 is the highest code in use, so the next free one is 30.
        /// </summary>
        WrongSpeed = 29,
    }
}
