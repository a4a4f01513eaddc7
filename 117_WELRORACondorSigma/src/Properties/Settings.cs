// The application's user settings (the class the settings designer writes), with the settings
// that the program reads and writes.
namespace WELRORA.CondorSigma.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// The one shared instance, built by the static field initializer before Default is first
        /// read. Synchronized marks it so the settings base locks around access to its values,
        /// letting different threads read and write the same object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Each call returns that same instance, so a value assigned through Settings.Default in
        /// one place is seen by every other reader in the process.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Defaults to true, so any user with no saved value reads true. Once false is stored and
        /// Save is called, later starts read false for that user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeSettings
        {
            // The cast unboxes the object held for this key. It is a bool because the setting's
            // type is taken from this property's type.
            get { return ((bool)(this["UpgradeSettings"])); }
            // Setting raises SettingChanging before the value is stored, where a handler may
            // cancel the change, and PropertyChanged after it is stored.
            set { this["UpgradeSettings"] = value; }
        }

        /// <summary>
        /// Reads false until the current user saves another value, since the base parses the
        /// default text "False" when no stored value exists.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KillOtherInstances
        {
            // The key text equals the property name. Renaming either one alone makes the lookup
            // throw, because no setting of that name exists.
            get { return ((bool)(this["KillOtherInstances"])); }
            set { this["KillOtherInstances"] = value; }
        }

        /// <summary>
        /// Each Windows user has a separate stored value because the setting is user-scoped, so a
        /// change made by one user is not seen by another.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExportSPC
        {
            get { return ((bool)(this["ExportSPC"])); }
            set { this["ExportSPC"] = value; }
        }

        /// <summary>
        /// False by default. After Reset is called on the settings instance, this flag reads false
        /// again.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ForceLogin
        {
            get { return ((bool)(this["ForceLogin"])); }
            set { this["ForceLogin"] = value; }
        }

        /// <summary>
        /// True by default. The lower-case first letter is part of the stored key, so the key
        /// string must keep this exact spelling.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool showRealTimeForceGraph
        {
            // There is no backing field. Each get goes through the indexer, so the value always
            // comes from the settings base's store.
            get { return ((bool)(this["showRealTimeForceGraph"])); }
            set { this["showRealTimeForceGraph"] = value; }
        }

        /// <summary>
        /// False until a true value is stored for the current user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogThreadStates
        {
            get { return ((bool)(this["LogThreadStates"])); }
            set { this["LogThreadStates"] = value; }
        }

        /// <summary>
        /// False by default. Calling Reload discards an unsaved assignment to this flag and returns
        /// the last saved value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartupAsWelroraUser
        {
            get { return ((bool)(this["StartupAsWelroraUser"])); }
            set { this["StartupAsWelroraUser"] = value; }
        }

        /// <summary>
        /// False by default. Like the other properties, its value is loaded into memory on first
        /// access and written back only by Save.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableMethodGroups
        {
            get { return ((bool)(this["EnableMethodGroups"])); }
            set { this["EnableMethodGroups"] = value; }
        }

        /// <summary>
        /// True by default, so a profile with no stored value reads true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LimitNrofrecords
        {
            get { return ((bool)(this["LimitNrofrecords"])); }
            set { this["LimitNrofrecords"] = value; }
        }

        /// <summary>
        /// False by default. This flag and TakePictureOfFailedMeasurements are stored under
        /// separate keys and read independently, so setting one leaves the other as it was.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TakePictureOfAllMeasurements
        {
            get { return ((bool)(this["TakePictureOfAllMeasurements"])); }
            set { this["TakePictureOfAllMeasurements"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TakePictureOfFailedMeasurements
        {
            get { return ((bool)(this["TakePictureOfFailedMeasurements"])); }
            set { this["TakePictureOfFailedMeasurements"] = value; }
        }

        /// <summary>
        /// False for every user profile that has no saved value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecordVideoOfEachTest
        {
            get { return ((bool)(this["RecordVideoOfEachTest"])); }
            set { this["RecordVideoOfEachTest"] = value; }
        }

        /// <summary>
        /// False by default. Each change raises PropertyChanged on the shared instance, so
        /// data-bound views update.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CompressMeasurementFiles
        {
            get { return ((bool)(this["CompressMeasurementFiles"])); }
            set { this["CompressMeasurementFiles"] = value; }
        }

        /// <summary>
        /// False by default. The key is long but must still match the property name character for
        /// character.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableFilterMethodsOnSensor
        {
            get { return ((bool)(this["DisableFilterMethodsOnSensor"])); }
            set { this["DisableFilterMethodsOnSensor"] = value; }
        }

        /// <summary>
        /// False by default, read through the shared Default instance like the other flags.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FormSelectsMethod
        {
            get { return ((bool)(this["FormSelectsMethod"])); }
            set { this["FormSelectsMethod"] = value; }
        }

        /// <summary>
        /// False until the current user stores true and saves it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ActivateUnitTest
        {
            get { return ((bool)(this["ActivateUnitTest"])); }
            set { this["ActivateUnitTest"] = value; }
        }

        /// <summary>
        /// False by default, kept under its own key, apart from EnableExternalTrigger.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BreakValueExternalTrigger
        {
            get { return ((bool)(this["BreakValueExternalTrigger"])); }
            set { this["BreakValueExternalTrigger"] = value; }
        }

        /// <summary>
        /// False by default. Its value is independent of BreakValueExternalTrigger even though both
        /// are read from the same store.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableExternalTrigger
        {
            get { return ((bool)(this["EnableExternalTrigger"])); }
            set { this["EnableExternalTrigger"] = value; }
        }

        /// <summary>
        /// False by default. An unsaved change is lost when the process ends.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ResetErrorMessagesOnStatusBar
        {
            get { return ((bool)(this["ResetErrorMessagesOnStatusBar"])); }
            set { this["ResetErrorMessagesOnStatusBar"] = value; }
        }

        /// <summary>
        /// False by default for a new profile.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowAxisChoiceForHysteresisGraph
        {
            get { return ((bool)(this["ShowAxisChoiceForHysteresisGraph"])); }
            set { this["ShowAxisChoiceForHysteresisGraph"] = value; }
        }

        /// <summary>
        /// False by default. Its stored value does not affect NrSamples, which keeps its own
        /// default of 100.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LimitNrSamples
        {
            get { return ((bool)(this["LimitNrSamples"])); }
            set { this["LimitNrSamples"] = value; }
        }

        /// <summary>
        /// True by default, so a first read returns true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsPictureFormatPng
        {
            get { return ((bool)(this["IsPictureFormatPng"])); }
            set { this["IsPictureFormatPng"] = value; }
        }

        /// <summary>
        /// False by default. X and Y are stored under separate keys, so each can be set without the
        /// other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReverseXForRelativeMoves
        {
            get { return ((bool)(this["ReverseXForRelativeMoves"])); }
            set { this["ReverseXForRelativeMoves"] = value; }
        }

        /// <summary>
        /// False by default, paired by name only with ReverseXForRelativeMoves; nothing here ties
        /// their values together.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReverseYForRelativeMoves
        {
            get { return ((bool)(this["ReverseYForRelativeMoves"])); }
            set { this["ReverseYForRelativeMoves"] = value; }
        }

        /// <summary>
        /// False by default for a user with no saved value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QuickGrading
        {
            get { return ((bool)(this["QuickGrading"])); }
            set { this["QuickGrading"] = value; }
        }

        /// <summary>
        /// False by default. Its value persists across runs only after Save is called.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AlwaysRetainLatestFormEntries
        {
            get { return ((bool)(this["AlwaysRetainLatestFormEntries"])); }
            set { this["AlwaysRetainLatestFormEntries"] = value; }
        }

        /// <summary>
        /// True by default, as is the next flag.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WhileRunningAutomationUpdateGraphs
        {
            get { return ((bool)(this["WhileRunningAutomationUpdateGraphs"])); }
            set { this["WhileRunningAutomationUpdateGraphs"] = value; }
        }

        /// <summary>
        /// True by default, so a new profile reads true here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WhileRunningAutomationMonitorFiducialRecognition
        {
            get { return ((bool)(this["WhileRunningAutomationMonitorFiducialRecognition"])); }
            set { this["WhileRunningAutomationMonitorFiducialRecognition"] = value; }
        }

        /// <summary>
        /// False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ContinueRepetitionTestWhenAborted
        {
            get { return ((bool)(this["ContinueRepetitionTestWhenAborted"])); }
            set { this["ContinueRepetitionTestWhenAborted"] = value; }
        }

        /// <summary>
        /// False by default. It is stored under a different key from FilterOnTester in the other
        /// part of the class.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FilterOnUserGroup
        {
            get { return ((bool)(this["FilterOnUserGroup"])); }
            set { this["FilterOnUserGroup"] = value; }
        }

        /// <summary>
        /// False until a true value is stored for the current user. The stored value survives
        /// restarts only if Save is called after it is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WarningPixelClockReductionHasBeenDisplayed
        {
            get { return ((bool)(this["WarningPixelClockReductionHasBeenDisplayed"])); }
            set { this["WarningPixelClockReductionHasBeenDisplayed"] = value; }
        }

        /// <summary>
        /// The digits in the name are part of the key and must match exactly.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveAutomationIn515OrOlderFormat
        {
            get { return ((bool)(this["SaveAutomationIn515OrOlderFormat"])); }
            set { this["SaveAutomationIn515OrOlderFormat"] = value; }
        }

        /// <summary>
        /// True by default, so a user with nothing saved reads true.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SensorShouldBeRotatedBack
        {
            get { return ((bool)(this["SensorShouldBeRotatedBack"])); }
            set { this["SensorShouldBeRotatedBack"] = value; }
        }

        /// <summary>
        /// True by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SigmaShouldBeParked
        {
            get { return ((bool)(this["SigmaShouldBeParked"])); }
            set { this["SigmaShouldBeParked"] = value; }
        }

        /// <summary>
        /// False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnablePatternRecognitionWithHalcon
        {
            get { return ((bool)(this["EnablePatternRecognitionWithHalcon"])); }
            set { this["EnablePatternRecognitionWithHalcon"] = value; }
        }

        /// <summary>
        /// Every bool from here through LookForExtensionsInTriggerVeddacCam defaults to false, so
        /// none of them reads true for a new profile until true is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInBarcodeScanners
        {
            get { return ((bool)(this["LookForExtensionsInBarcodeScanners"])); }
            set { this["LookForExtensionsInBarcodeScanners"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInWaferLoaders
        {
            get { return ((bool)(this["LookForExtensionsInWaferLoaders"])); }
            set { this["LookForExtensionsInWaferLoaders"] = value; }
        }

        /// <summary>
        /// False by default. It is stored apart from WaferLoaderMinoVel, so both can be true at
        /// once as far as this class is concerned.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WaferLoaderRorze
        {
            get { return ((bool)(this["WaferLoaderRorze"])); }
            set { this["WaferLoaderRorze"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WaferLoaderMinoVel
        {
            get { return ((bool)(this["WaferLoaderMinoVel"])); }
            set { this["WaferLoaderMinoVel"] = value; }
        }

        /// <summary>
        /// False by default for each user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExtensionSecsGemHost
        {
            get { return ((bool)(this["ExtensionSecsGemHost"])); }
            set { this["ExtensionSecsGemHost"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInLeadframeLoaders
        {
            get { return ((bool)(this["LookForExtensionsInLeadframeLoaders"])); }
            set { this["LookForExtensionsInLeadframeLoaders"] = value; }
        }

        /// <summary>
        /// A long key; a one-letter mismatch between this string and the property name makes the
        /// lookup throw.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInLeadframeIndexerWithSigmatek
        {
            get { return ((bool)(this["LookForExtensionsInLeadframeIndexerWithSigmatek"])); }
            set { this["LookForExtensionsInLeadframeIndexerWithSigmatek"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsLookupRecipeName
        {
            get { return ((bool)(this["LookForExtensionsLookupRecipeName"])); }
            set { this["LookForExtensionsLookupRecipeName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInBarcodeToAutomationNameService
        {
            get { return ((bool)(this["LookForExtensionsInBarcodeToAutomationNameService"])); }
            set { this["LookForExtensionsInBarcodeToAutomationNameService"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInGetRecipeNamePTI
        {
            get { return ((bool)(this["LookForExtensionsInGetRecipeNamePTI"])); }
            set { this["LookForExtensionsInGetRecipeNamePTI"] = value; }
        }

        /// <summary>
        /// False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInIOExtensions
        {
            get { return ((bool)(this["LookForExtensionsInIOExtensions"])); }
            set { this["LookForExtensionsInIOExtensions"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInRotationTable
        {
            get { return ((bool)(this["LookForExtensionsInRotationTable"])); }
            set { this["LookForExtensionsInRotationTable"] = value; }
        }

        /// <summary>
        /// These two keys differ by one letter. A typo in either string would bind to the other
        /// setting or to none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInuEye
        {
            get { return ((bool)(this["LookForExtensionsInuEye"])); }
            set { this["LookForExtensionsInuEye"] = value; }
        }

        /// <summary>
        /// False by default, read under its own key next to LookForExtensionsInuEye.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInvEye
        {
            get { return ((bool)(this["LookForExtensionsInvEye"])); }
            set { this["LookForExtensionsInvEye"] = value; }
        }

        /// <summary>
        /// False by default. It is stored apart from ExportSPC.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForSPCExportExtensions
        {
            get { return ((bool)(this["LookForSPCExportExtensions"])); }
            set { this["LookForSPCExportExtensions"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInCustomerSpecific
        {
            get { return ((bool)(this["LookForExtensionsInCustomerSpecific"])); }
            set { this["LookForExtensionsInCustomerSpecific"] = value; }
        }

        /// <summary>
        /// False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInDoTriggerExternalApplication
        {
            get { return ((bool)(this["LookForExtensionsInDoTriggerExternalApplication"])); }
            set { this["LookForExtensionsInDoTriggerExternalApplication"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LookForExtensionsInTriggerVeddacCam
        {
            get { return ((bool)(this["LookForExtensionsInTriggerVeddacCam"])); }
            set { this["LookForExtensionsInTriggerVeddacCam"] = value; }
        }

        /// <summary>
        /// The default text "0" is converted to the int 0 on first read, and the getter then
        /// unboxes it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AutomationTestTimeout
        {
            // Unboxing to int works because the stored object's type comes from this int property.
            get { return ((int)(this["AutomationTestTimeout"])); }
            // Any int is stored, negatives included. No range is checked here.
            set { this["AutomationTestTimeout"] = value; }
        }

        /// <summary>
        /// The default text "1000" becomes the int 1000 for a user with no saved value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int Nrofrecords
        {
            get { return ((int)(this["Nrofrecords"])); }
            set { this["Nrofrecords"] = value; }
        }

        /// <summary>
        /// Reads 100 until the user stores and saves another number.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int NrSamples
        {
            get { return ((int)(this["NrSamples"])); }
            set { this["NrSamples"] = value; }
        }

        /// <summary>
        /// Defaults to 90. The setter accepts any int, so a value outside 0 to 100 is stored as
        /// given.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("90")]
        public int JpegQuality
        {
            get { return ((int)(this["JpegQuality"])); }
            set { this["JpegQuality"] = value; }
        }

        /// <summary>
        /// Defaults to 10000 for a new profile.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int QueryMaxRecords
        {
            get { return ((int)(this["QueryMaxRecords"])); }
            set { this["QueryMaxRecords"] = value; }
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so a first read returns a zero-length
        /// string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastBackupDirectory
        {
            // A null assigned through the setter passes this cast unchanged and is read back as
            // null.
            get { return ((string)(this["LastBackupDirectory"])); }
            set { this["LastBackupDirectory"] = value; }
        }

        /// <summary>
        /// Defaults to an empty string. It holds only the text stored for it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastAutomationSelected
        {
            get { return ((string)(this["LastAutomationSelected"])); }
            set { this["LastAutomationSelected"] = value; }
        }

        /// <summary>
        /// The three report-name settings below are stored under separate keys, each with an empty
        /// default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MeasurementsReportName
        {
            get { return ((string)(this["MeasurementsReportName"])); }
            set { this["MeasurementsReportName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CalibrationReportName
        {
            get { return ((string)(this["CalibrationReportName"])); }
            set { this["CalibrationReportName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GRRReportName
        {
            get { return ((string)(this["GRRReportName"])); }
            set { this["GRRReportName"] = value; }
        }

        /// <summary>
        /// A long key that must match the property name exactly for the lookup to succeed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedAlgorithmToDetermineConcentricityCorrectionParameter
        {
            get { return ((string)(this["SelectedAlgorithmToDetermineConcentricityCorrectionParameter"])); }
            set { this["SelectedAlgorithmToDetermineConcentricityCorrectionParameter"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DirectoryForCheckingPlatform
        {
            get { return ((string)(this["DirectoryForCheckingPlatform"])); }
            set { this["DirectoryForCheckingPlatform"] = value; }
        }

        /// <summary>
        /// Empty by default. It keeps whatever text is last stored and saved for the current user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPathToWaferMap
        {
            get { return ((string)(this["LastPathToWaferMap"])); }
            set { this["LastPathToWaferMap"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WaferMapExportScreendumpLastExtension
        {
            get { return ((string)(this["WaferMapExportScreendumpLastExtension"])); }
            set { this["WaferMapExportScreendumpLastExtension"] = value; }
        }

        /// <summary>
        /// There is no default value attribute, so for a user with nothing saved the getter returns
        /// null, not an empty array. Readers must handle null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] WindowPlacementMessagesWindow
        {
            // Casting null to byte[] does not throw, so the first-run read yields null.
            get { return ((byte[])(this["WindowPlacementMessagesWindow"])); }
            set { this["WindowPlacementMessagesWindow"] = value; }
        }

        /// <summary>
        /// Like WindowPlacementMessagesWindow, it has no default and is null until a value is
        /// saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] PlacementWafermapWindow
        {
            get { return ((byte[])(this["PlacementWafermapWindow"])); }
            set { this["PlacementWafermapWindow"] = value; }
        }

        /// <summary>
        /// No default either, so it reads null until an assignment is followed by Save.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] PlacementWindowAutomationEditor
        {
            get { return ((byte[])(this["PlacementWindowAutomationEditor"])); }
            set { this["PlacementWindowAutomationEditor"] = value; }
        }
    }
}
