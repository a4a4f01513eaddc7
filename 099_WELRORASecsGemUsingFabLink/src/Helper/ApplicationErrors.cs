/*
 * Error numbers for this component, tagged with the TestSystem category. The exception types cast
 * a member to int to set ErrorNumber, so each value here is the number that exception carries.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.SecsGemUsingFabLink.Helper
{
    [ErrorCategoryAttribute(ErrorCategory.TestSystem)]
    enum ApplicationErrors
    {
        Unknown = 0,
        /// <summary>
        /// The members up to NoLicenseInstalledForAnyOfTheMacAddresses take the implicit values 1
        /// to 4 in order, so inserting one among them renumbers those after it.
        /// </summary>
        LicenseInvalid,
        ReceivedRemoteCommandWhileOnlineLocal,
        StartDisabled,
        NoLicenseInstalledForAnyOfTheMacAddresses,
        /// <summary>
        /// From here every value is explicit, starting at 1002; 1011, 1012, 1025 and 1026 are not
        /// used.
        /// </summary>
        NoWaferDetected = 1002,
        ErrorInMapData = 1003,
        TimeoutWhileWaitingForMapData = 1004,
        CollectionEventNameNotFound = 1005,
        CollectionEventIdNotFound = 1006,
        VariableNameNotFound = 1007,
        VariableIdNotFound = 1008,
        RestartSoftwareForLicenseToTakeEffect = 1009,
        RestartSoftwareAgainForLicenseToTakeEffect = 1010,
        BincodeFormatError = 1013,
        NoElementsToReport = 1014,
        WaitUntilEquipmentHasFinishedInitialization = 1015,
        XmlElementInXmlFileNotRecognized = 1016,
        XmlEndElementNotInXmlFile = 1017,
        RemoteCommandRejected = 1018,
        NoRecipesinAutomation = 1019,
        MeasurementResultNotFound = 1020,
        NoSampleData = 1021,
        NoMeasurementData = 1022,
        TooMuchMeasurementData = 1023,
        ParameterNotAllowedInRemoteCommand = 1024,
        HeaderMustHave10Bytes = 1027,
        EquipmentPerformanceTrackingIdleError = 1028,
    }
}
