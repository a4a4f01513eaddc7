/*
 * Defines the numeric error codes the application reports, as an int-backed enum with the Warning
 * category attribute from UtilsManaged applied to the type. Every member has an explicit value.
 * The values fall into numeric blocks by subsystem: serial and configuration problems below 50,
 * motor driver, positioning, optional configuration, axes, leadframe and magazine handling from
 * 129, homing and referencing from 200, wafer loader, camera, sensor, external motion platform, a
 * mixed 600 block, configuration checks from 750, load ports from 800, and program-level faults
 * from 10000. Because the values are fixed, a code keeps its meaning when members are reordered.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// The category is attached once to the enum type, not to individual members, so every code
    /// below carries the same Warning category.
    /// </summary>
    [ErrorCategoryAttribute(ErrorCategory.Warning)]
    public enum ApplicationErrors
    {
        /// <summary>
        /// Zero is also the value of a default-initialised ApplicationErrors, so an unset error
        /// reads as Unspecified.
        /// </summary>
        Unspecified = 0,
        NoBarcodeScanner = 2,
        NoLightController = 3,

        /// <summary>
        /// The numbers are not contiguous, so a new member needs an explicit unused value; reusing
        /// an existing number would make two names alias the same code.
        /// </summary>
        FactoryModeIsSet = 4,
        ExpectingAnAnswer = 5,
        SerialPortProblem = 7,

        AutohookHeightMustBeSetFirst = 9,
        MoveNotCompletedException = 12,
        WorkAreaExceededException = 13,
        AlreadyHandlingAnotherMoveCommand = 14,
        NonDestructHoldForceTooLargeForSensorAssembly = 15,
        VersionException = 16,
        SerialPortsConfigurationException = 17,
        ToolTouchingTestPieceException = 18,
        SerialPortInUse = 19,
        MotherboardException = 20,
        TesterDisconnectedException = 21,
        CommandNotImplemented = 22,
        RMUCommunicationError = 23,
        ConfigurationError = 24,
        TimeoutWhileFlashing = 25,
        SerialCommunicationProblem = 26,
        AboutToWriteInvalidConfiguration = 28,
        SigmaDoesNotRespond = 29,
        InstallationError = 30,
        ConfigurationNotRight = 33,
        StartingNonDestructTestWithZeroForce = 34,
        CannotReadEeprom = 35,
        ConfigurationHasInvalidxml = 36,
        ConfigurationErrorDigitalIO = 37,
        DigitalIONoProviders = 38,
        DigitalIOProviderNotFound = 39,
        AnalogIOProviderNotFound = 40,
        IOPinNotFound = 41,
        ConfigurationNoDefaultIoConnectionRule = 42,
        SelectIOProviderFirst = 43,
        NoInputs = 44,
        NoOutputs = 45,
        NoDigitalIOs = 46,

        /// <summary>
        /// Block 80–81 covers motor driver configuration files.
        /// </summary>
        WrongMotorDriverConfigurationFile = 80,
        MotorDriverConfigurationShouldBeUpdated = 81,

        /// <summary>
        /// Block 90–93 covers waiting on positioning events and zero-speed moves.
        /// </summary>
        PositioningExpectedEventDidNotOccur = 90, 
        PositioningExpectedEventCancelled = 91,
        PositioningExpectedEventUnexpectedTimeout = 92,
        CannotMoveWithZeroSpeed = 93,

        /// <summary>
        /// Block 100–104 covers missing or exceeded optional configuration.
        /// </summary>
        OptionalConfigMissingSwConfig = 100,
        OptionalConfigMissingHwConfig = 101,
        OptionalConfigSpeedExceeded = 102,
        OptionalConfigForceExceeded = 103,
        OptionalConfigFiducialMarkRecognitionNotEnabled = 104,

        /// <summary>
        /// Block 110–114 covers axis definition, availability and selection.
        /// </summary>
        LinearAxisNotDefined = 110,
        AxisNotAvailable = 111,
        AxesHaveNotYetBeenConfigured = 112,
        NoAxesSelected = 113,
        AxesShouldBeIdle = 114,

        NotEnoughIOPortsAvailable = 120,

        /// <summary>
        /// Block 129–162 covers leadframes, magazines, loaders and the leadframe handling module;
        /// 158 is not assigned.
        /// </summary>
        NoLoadingAlgorithm = 129,
        NoLeadframeWithThisName = 130,
        NoLeadframesDefined = 131,
        FirstSelectLeadframe = 132,
        LeadframeExpectedSomewhereOnLeadframeHandler = 133,
        NoLeadframeHandlingModule = 134,
        NoMagazineParameters = 135,
        NoLeadframeLoader = 136,
        LeadframeExpected = 137,
        EndlessLoop = 138,
        StillDetectLeadframe = 139,
        NoLeadframeTypeSelected = 140,
        LeadframeParametersNotFound = 141,
        LeadframeDetectionSensorFiresTooQuickly = 142,
        LeadframeParametersInUse = 143,
        MagazineParametersInUse = 144,
        FailedToPullInTheLeadframe = 145,
        PeripheralDoesNotSupportStoringFiles = 146,
        BypassedLeadframeHandlingModuleNeedsToBeAdjusted = 147,
        LeadframeSlotNumberNotValid = 148,
        LeadframeHasNoColumns = 149,
        UnloadingLeadframeError = 150,
        LeadframeLoaderDoesNotSupportStoringFiles = 151,
        LeadframeLoaderCannotImportFileWithWrongExtension = 152,
        TimeoutAdjustingLeadframeLoaderAndHandlingModule = 153,
        DefineMagazineBeforeDefiningLeadframe = 154,
        MagazineParametersNotFound = 155,
        MagazineNameNotSpecified = 156,
        WrongLeadframeSelected = 157,
        LeadframeMaskingFailed = 159,
        RightEdgeDetectionOfLeadframeNotSupported = 160,
        MoveMaskOverElementWithIndexNotSupported = 161,
        LeadFrameSensorError = 162,

        /// <summary>
        /// Block 200–203 covers homing and reference segments.
        /// </summary>
        HomingProblem = 200,
        ReferencingException = 201,
        LessReferenceSegmentsThenExpected = 202,
        NoReferenceSegmentsHaveBeenRecorded = 203,

        /// <summary>
        /// Block 300–305 covers the wafer loader and its moves.
        /// </summary>
        WaferLoaderNotConnected = 300,
        MoveToWaferLoadUnloadTakesTooLong = 301,
        MoveWaferDownTakesTooLong = 302,
        PusherCannotBeMovedToSafePosition = 303,
        CleanerCannotBeMovedToSafePosition = 304,
        CannotGoOnlineRemoteSinceThereIsAWaferOnTheWorkholder = 305,

        /// <summary>
        /// Block 320–328 covers stage position, cameras and tool-to-camera offsets.
        /// </summary>
        StageIsNotInMicroscopePosition = 320,
        NoSensorToRetrieveTheCameraToolOffsetFrom = 322,
        NoCameraAtThisStagePosition = 323,
        FixedcameraOffset = 324,
        ToolToCameraOffsetsZero = 325,
        ToolToCameraOffsetsMustHaveFourVectors = 326,
        CameraAlreadyBeingDisplayed = 327,
        CameraOffset45DegreesExpected = 328,

        /// <summary>
        /// Block 401–405 covers sensors and sensor assemblies.
        /// </summary>
        SensorHasBeenDisabled = 401,
        SensorModuleNotSuitable = 402,
        SensorAssemblyHasNotBeenLoadedCorrectly = 403,
        NoSensorAssembly = 404,
        ClampCalibrationRequired = 405,

        /// <summary>
        /// Block 450–452 covers the external motion platform.
        /// </summary>
        NoExternalMotionPlatformConfigured = 450,
        NoTemperatureConfiguredForThisAxis = 451,
        NotSupportedOnExternalMotionPlatform = 452,

        NoSamples = 500,

        /// <summary>
        /// Block 600–627 mixes production testing, XY table maps, firmware updates, joysticks and
        /// cleaners.
        /// </summary>
        ProductionTestException = 600,
        XYTableMapException = 601,
        UnrealisticLandingForce = 604,
        NegativeVelocityComponent = 605,
        PELVILIATableMapEnableUsePitch = 607,
        PELVILIATableMapPitchMustBePositive = 608,
        PELVILIATableMapNrOfColumnsAndRowsMustBePostive = 609,
        AutomatedUpdateDspSoftwareNotSafe = 610,
        OnlyUpdateOfBootLoaderAllowed = 611,
        RemoveHeadBeforeUpdating = 612,
        JoystickButtonNotMapped = 613,
        CannotMoveStagesWhenJoysticksAreEnabled = 614,
        CommandNotAvailable = 615,
        ArgumentOutOfRange = 616,
        NoContactLessJawCleaner = 617,
        ToolCleanerNotDefined = 618,
        CameraForXYTableMapRecordingNotAssigned = 619,
        CameraToolMapFileNotFound = 620,
        JoystickButtonNotAlwaysAvailable = 621,
        ZHeightHasBeenDisabled = 623,
        UseMultipleXYTableMapValuesNoSupportedByThisVersion = 624,
        NoSensorSerialNumberAssociatedWithThisSensorAssembly = 625,
        NoTouchdowntestPositionAssociatedWithThisSensor = 626,
        NoAbsPositionRobotLoadUnload = 627,

        /// <summary>
        /// Block 640–650 covers IO assignment, output triggers, firmware images, data formats and
        /// jog moves.
        /// </summary>
        AssignIoToVacuumFunction = 640,
        CleanPositionHasNotBeenEnabled = 641,
        NoModuleImplementingOutputTriggerHasBeenConfigured = 642,
        MoveTweezerAwayFromHeatSource = 643,
        TestingHasBeenDisabled = 644,
        MisseddataPackages = 645,

        FirmwareImageNotValid = 646,
        DataCommunicationFormatError = 647,

        UnhandledJogMove = 648,
        MotorDriverStandardAxisLengthNotDefined = 649,
        MotorDriverAxisDoesNotSupportUpdateFirmware = 650,

        /// <summary>
        /// Codes from 700 cover XY table map positions and machine busy state, and 750–754 cover
        /// cross-checks between configuration settings.
        /// </summary>
        XYTableMapExceptionLastToolPositionUnknown = 700,
        LoadTypeDependsOnSensorType = 701,
        MachineBusy = 702,
        ConfigurationErrorExternalMotionPlatformHeadShouldBeConfiguredToMoveWithX = 750,
        ConfigurationErrorHeadShouldBeConfiguredToMoveWithZ = 751,
        ConfigurationErrorTechnosoftDriversWrongFirmware = 752,
        ConfigurationErrorScalingFactorBeyondReasonableLimits = 753,
        ConfigurationErrorLeadframeWorkholderButNoLoadframeLoader = 754,

        /// <summary>
        /// Block 800–802 covers load port and leadframe loader readiness.
        /// </summary>
        LoadportNotReadForLoading = 800,
        LoadportNotReadForUnloading = 801,
        LeadframeLoaderNotReadForLoading = 802,

        /// <summary>
        /// Program-level faults start at 10000, well above every subsystem block.
        /// </summary>
        ProgramError = 10000,
        NaNSituation = 10001,   // When a double is not a number 

        /// <summary>
        /// This is bit 30, 1073741824. Every other value is at most 10001, which is below 2^14, so
        /// OR-ing this bit with a code such as 616 gives 1073742440, and that still holds 616 in
        /// its low bits.
        /// </summary>
        ErrorEnumPrefix = 1 << 30,
    }
}
