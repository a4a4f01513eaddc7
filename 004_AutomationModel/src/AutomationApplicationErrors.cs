/*
 * Error codes for the automation model, tagged through the ErrorCategory attribute as belonging to
 * the Automation category. Every member has an explicit number, so reordering members does not
 * change any value. The codes run mostly from 0 upward, with a separate block starting at 2004 for
 * the GEM SECS host errors.
 */
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [ErrorCategory(ErrorCategory.Automation)]
    public enum AutomationApplicationErrors
    {
        /// <summary>
        /// Zero is also the value of default(AutomationApplicationErrors), so an error that was
        /// never set reads as Unknown.
        /// </summary>
        Unknown = 0,
        NoValidSensor = 1,
        ErrorWhileWaitingForJoystickButton = 2,

        FiducialNotFound = 3,
        MatrixElementsOutsideBounds = 4,
        ToolToCameraOffsetInvalid = 5,
        ErrorWhileMoving = 6,

        SampleDefinitionNotSet = 7,
        TestAborted = 8,

        NoCameraAtThisStagePosition = 9,
        NoSensorAtThisPosition = 10,
        ErrorWhileSelectingSensor = 11,

        ForceRangeNotValid = 12,
        NoValidSensorForThisMethod = 13,
        BaseFiducialNotFound = 14,

        RotationalFiducialNotFound = 15,
        RotationalFiducialNotWithinTolerance = 16,

        NoPatternsAvailable = 17,
        NoFiducialsAvailable = 18,

        StopRequested = 19,

        OffsetNotSet = 20,
        ErrorInFormFieldAndValues = 21,
        SampleRefersToNonExistingForm = 22,
        SampleRefersToNonExistingMethod = 23,
        SampleRefersToMethodWithoutSettings = 24,
        RelativeBasePositionNotSet = 25,

        NoValidSampleNrCreated = 26,
        AutoHookNotAvailable = 27,

        NoValidMatrixRowOrColumn = 28,
        AnAutomationWindowRunIsAlreadyOpened = 29,
        AnAutomationWindowEditIsAlreadyOpened = 30,
        CannotOpenEditWindowWhenAutomationRunning = 31,
        MaxWaitTimeForDisplayOfAutomationWindowExceeded = 32,
        MaxWaitTimeForLoadingAutomationExceeded = 33,
        RandomizeNotPossible = 34,
        SurfaceNotdetected = 35,
        CheckAutomationError = 36,
        OperatorCancelRequested = 37,
        SampleDefinitionPossiblyHasNoMethod = 38,

        /// <summary>
        /// The numbering goes from 38 to 40 here, and later from 46 to 48, so the values are not
        /// contiguous.
        /// </summary>
        AutomationFileIsEmpty = 40,
        ImageRecognitionSoftwareNotAvailable = 41,
        NoImageDetectionScriptOrScriptNotAnalyzed = 42,
        ManualCorrectionProcedureCancelled = 43,
        StopRequestedFromErrorDialog = 44,
        DialogChoiceNotHandled = 45,
        NoParent = 46,

        NotImplemented = 48,
        WhenUnderRemoteControlSlotnumbersShouldHaveBeenPassedFromTheHost = 49,
        TimeOutWaitingForAllSamplesToBeExported = 50,
        TakePictureError = 51,
        CameraNotWorkingError = 52,
        OCRSecsgemFail = 53,
        EndlessLoopInAutomation = 54,
        InvalidAutomationReferencePlacement = 55,
        ToolInspectionError = 56,

        #region GEM SECS errors
        /// <summary>
        /// This block starts at 2004, well above the general codes, so these values stay apart from
        /// the general automation errors.
        /// </summary>
        SubstrateMapCannotBeHandled = 2004,
        TargetMaximumNumberOfUnitsCannotBeMet = 2005,
        LeadframeNotLoaded = 2006,
        #endregion
    }
}
