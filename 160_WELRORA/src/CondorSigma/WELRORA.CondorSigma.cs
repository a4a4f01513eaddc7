/*
 * Declares enums shared across the application: numbered error codes tagged with the application
 * error category, the calibration polynomial orders, a wire direction, and the actions available
 * for a measurement. The enums that carry Description attributes hold their display text there and
 * name a converter type built over the enum itself.
 */
namespace WELRORA.CondorSigma
{
    using System.ComponentModel;
    using System.Linq;
    using WELRORA.UtilsManaged;
    /// <summary>
    /// Every member has an explicit value, so adding a member never shifts the others. The codes
    /// come in groups (0–3, 52–54, 203–207, 300–311, 400–402, 500–524), so new codes should keep to
    /// the matching group.
    /// </summary>
    [ErrorCategory(ErrorCategory.Application)]
    public enum ApplicationErrors
    {
        Unknown = 0,
        FirstRun = 1,
        NotConnected = 2,
        NoSampleSelected = 3,
        SecondReferencePointShouldBeFartherAwayFromTheFirst = 52,
        SecondReferencePointProbablyNotOnSamePositionWithinDieAsFirst = 53,
        Define1Or2ReferencePoints = 54,
        NoRecipeSelected = 203,
        DataBaseCreationException = 204,
        AutomationAborted = 205,
        AutomationWindowAlreadyOpen = 206,
        AutomationCannotEditWhileRunning = 207,
        NoBarcodeParseException = 300,
        NoExportsDefined = 301,
        TesterNotOnlineRemote = 302,
        MEFCompositionException = 303,
        NotLargeAddressAware = 304,
        WMIMightBeCorrupt = 305,
        SqlServerManagerNotInstalled = 306,
        SqlConnectionStringNotRight = 307,
        NoExportDefinitionSelected = 308,
        MEFException = 309,
        ExportTypeNotFound = 310,
        InstallationError = 311,
        MESOneMethodNamesNotFoundInDatabase = 400,
        MESNoneOfTheMethodNamesFoundInDatabase = 401,
        MESNoMethodNamesReturned = 402,
        WindowsIsShuttingDown = 500,
        ErrorReadingListOfExportedMefAssemblies = 501,
        BackingUpSystemFilesFailed = 502,
        RestoreSystemFilesFailed = 503,
        ProgrammingError = 504,
        FailedToTakePicture = 505,
        SensorAssemblyCheckTemperatureSensor = 506,
        ConfigurationError = 507,
        LogonError = 508,
        BackwardCompatibiltyDigitalIoException = 509,
        PleaseRestartBecauseOfConfigurationChanges = 510,
        TemperatureCalibrationShouldBeDoneAtDifferentTemperatures = 511,
        TemperatureCalibrationCoefficientsProbablyWrong = 512,
        ADCountsForTemperatureOnForceSensorNotTrusted = 513,
        ADCountsForForceSensorNotTrusted = 514,
        UnexpectedDeclineInADCValues = 515,
        ErrorInApplyingTemperatureCalibration = 516,
        NormalisedADCountForceForLowerTemperatureShouldBeOne = 517,
        SetForceEquals0 = 518,
        NoValidSensorAvailable = 519,
        NoMeasurementUnit = 520,
        MicrosoftVCRedistributables64NotInstalled = 521,
        CannotSelectSensorWhileInBetweenTwoSensors = 522,
        LicenseInvalid = 523,
        FUR_ExportOverViewRetrievalImpossible = 524
    }

    public enum CalibrationPolynomType
    {
        /// <summary>
        /// Setting -1 here makes the following members count on from 0: firstOrder = 0, secondOrder
        /// = 1, thirdOrder = 2, so each numeric value is one less than the polynomial's order.
        /// </summary>
        firstOrder_no_offset = -1,
        firstOrder,
        secondOrder,
        thirdOrder
    }

    /// <summary>
    /// No access modifier is given, so this enum is internal to its assembly. TowardsWire is 1 and
    /// AwayFromWire is -1, so the two values are arithmetic negatives of each other.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<Direction>))]
    enum Direction
    {
        [Description("Towards wire")]
        TowardsWire = 1,
        [Description("Away from wire")]
        AwayFromWire = -1,
    }
    /// <summary>
    /// The enum is backed by byte, so any stored value must fit in 0–255. The five actions use 0–4,
    /// and each has its display text in its Description.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ENActions>))]
    public enum ENActions : byte
    {
        [Description("Consider fail")]
        ConsiderFail = 0,
        [Description("Consider warning")]
        ConsiderWarning = 1,
        [Description("Force measurement remark")]
        ForceRemark = 2,
        [Description("Unlock by engineer")]
        UnlockByEngineer = 3,
        [Description("Reject measurement")]
        Reject = 4
    }
}
