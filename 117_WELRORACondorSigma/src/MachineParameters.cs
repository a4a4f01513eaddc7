/*
 * Holds the machine-wide parameters behind several interfaces. These are the folders derived from
 * a base directory, the PC configuration loaded from a file, pass-through views of the user
 * settings, the current user, method and result code, and services injected after construction.
 * Folder properties compute their paths on each access, and three of them fall back to a BaseDir
 * subfolder when their setting is empty. Changes are raised as PropertyChanged through the base
 * class, and a user change also raises UserChanged. Sensor and camera lookups read the per-serial
 * storages in Config, and a sensor's storage is created on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Settings = WELRORA.CondorSigma.Properties.Settings;
using WELRORA.DatabaseFunctionality;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCExport;
using WELRORA.SPCExportFormatter;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The program's machine parameters (created by <see cref="Context"/>): the folders under the
    /// base directory, the PC configuration read from Config.xml (<see cref="Config"/>), the user
    /// settings (<see cref="Settings"/>), the current user, method and result code, and the services
    /// the main window injects.
    /// </summary>
    public class MachineParameters : SimpleINotifyPropertyChangedImplementation, IMachineParameters, IApplicationDirectories,
        IReportNameProvider, ISPCDataProviderSettings, IDatabaseFunctionalityParameters, ISupportsSanityCheck, ISupportsReportConfiguration
    {
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Compared by reference in CurrentUser's setter.
        /// </summary>
        private User _currentUser;
        private IMethod _currentlySelectedMethod;
        private RCOD_Resultcodes _resultCode;
        private byte? _resultcodePercentage;
        private string _automationBarcode;
        private bool _wireDetect;
        private IDetermineConcentricityCorrectionParameters _selectedAlgorithm;
        private ISPCExporter _spcExporter;
        private ISPCFormatter _spcFormatter;

        /// <summary>
        /// Reads the configuration <paramref name="configName"/> (relative to <paramref name="baseDir"/>, or
        /// a full path). A missing file gives the default configuration; an unreadable one the most
        /// recent automatic backup.
        /// </summary>
        public MachineParameters(string baseDir, IDialogService dialogService, string configName)
        {
            _dialogService = dialogService;
            // BaseDir must be set before ConfigFile and AutomaticBackupsDir are built, because
            // both derive from it.
            BaseDir = baseDir;
            // Path.Combine returns configName unchanged when it is rooted, so a full path
            // overrides baseDir. A null name means Config.xml in baseDir.
            ConfigFile = Path.Combine(baseDir, configName ?? "Config.xml");
            // A null result from ReadFromFile is replaced by a default PCConfig, so Config is
            // never null once construction succeeds.
            Config = PCConfig.ReadFromFile(ConfigFile, AutomaticBackupsDir, dialogService) ?? new PCConfig(dialogService);
        }

        #region Configuration

        public PCConfig Config { get; private set; }

        public string ConfigFile { get; }

        public void SaveConfigurationFile()
        {
            // Writes the PCConfig only; the user settings are not saved here.
            Config.Store();
        }

        #endregion

        #region Directories

        public string BaseDir { get; }
        /// <summary>
        /// Each folder is rebuilt from BaseDir on every read; a BaseDir of D:\Sigma gives
        /// D:\Sigma\Export.
        /// </summary>
        public string ExportDir => Path.Combine(BaseDir, "Export");
        public string ResourceDir => Path.Combine(BaseDir, "Resources");
        public string ReportDir => Path.Combine(BaseDir, "Reports");
        public string CalResultsDir => Path.Combine(BaseDir, "CalResults");
        public string AutomaticBackupsDir => Path.Combine(BaseDir, "AutomaticBackups");
        public string HalconDir => Path.Combine(BaseDir, "Halcon");
        public string XYTableMapDataDir => Path.Combine(BaseDir, "XYTableMapData");
        public string FieldItemImagesDir => Path.Combine(BaseDir, "FieldItemImages");
        public string FiducialDir => Path.Combine(BaseDir, "Fiducials");
        public string AutomationDir => Path.Combine(BaseDir, "Automations");
        public string AutoPrintDir => Path.Combine(BaseDir, "AutoPrint");
        public string FiltersDir => Path.Combine(BaseDir, "Filters");
        public string SensorDir => Path.Combine(BaseDir, "Sensors");
        public string QueryDir => Path.Combine(BaseDir, "Queries");

        public string PictureDir
        {
            // An empty or null setting gives the Pictures folder under BaseDir. Any other value is
            // used as it stands.
            get { return DirOrDefault(Settings.Default.PictureDir, "Pictures"); }
            // Writes to Settings.Default in memory without calling Save. Writing an empty string
            // brings back the default folder.
            set { Settings.Default.PictureDir = value; OnPropertyChanged(nameof(PictureDir)); }
        }

        public string ResultsDir
        {
            get { return DirOrDefault(Settings.Default.ResultsDir, "Results"); }
            set { Settings.Default.ResultsDir = value; OnPropertyChanged(nameof(ResultsDir)); }
        }

        public string ResultcodeImagesDir
        {
            get { return DirOrDefault(Settings.Default.ResultcodeImagesDir, "ResultcodeImages"); }
            set { Settings.Default.ResultcodeImagesDir = value; OnPropertyChanged(nameof(ResultcodeImagesDir)); }
        }

        private string DirOrDefault(string configured, string defaultName)
        {
            // An empty configured value with defaultName "Results" gives BaseDir\Results.
            return string.IsNullOrEmpty(configured) ? Path.Combine(BaseDir, defaultName) : configured;
        }

        /// <summary>
        /// A new array is built on each read, so the three configurable folders reflect the current
        /// settings. CreateDirectories and SanityCheck both use it.
        /// </summary>
        private IEnumerable<string> AllDirectories => new[]
        {
            BaseDir, ExportDir, ResourceDir, ReportDir, ResultsDir, CalResultsDir, PictureDir, ResultcodeImagesDir,
            AutomaticBackupsDir, HalconDir, XYTableMapDataDir, FieldItemImagesDir, FiducialDir, AutomationDir,
            AutoPrintDir, FiltersDir, SensorDir, QueryDir
        };

        public void CreateDirectories()
        {
            Utils.CreateDirectories(AllDirectories.ToArray());
        }

        /// <summary>
        /// After the database is deleted: removes the files that belonged to its records (results,
        /// calibration results and measurement pictures).
        /// </summary>
        public void CleanDirectoriesAssociatedWithDatabase()
        {
            // Only these three folders are cleaned. Their files are deleted, but the folders and
            // subfolders remain.
            foreach (var dir in new[] { ResultsDir, CalResultsDir, PictureDir })
            {
                // A missing folder is skipped.
                if (Directory.Exists(dir))
                {
                    foreach (var file in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories))
                    {
                        // A file that cannot be deleted throws out of the loop, and the files
                        // after it stay in place.
                        File.Delete(file);
                    }
                }
            }
        }

        #endregion

        #region User, method and result code

        public event EventHandler<UserChangedEventArgs> UserChanged;

        public User CurrentUser
        {
            get { return _currentUser; }
            set
            {
                // Setting the same instance raises nothing. A different user, or null, raises both
                // property changes and then UserChanged.
                if (!ReferenceEquals(_currentUser, value))
                {
                    _currentUser = value;
                    OnPropertyChanged(nameof(CurrentUser));
                    // OperatorLevel is derived from the user, so it is announced together with it.
                    OnPropertyChanged(nameof(OperatorLevel));
                    UserChanged?.Invoke(this, new UserChangedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// None while no user is set.
        /// </summary>
        public EnOperatorLevel OperatorLevel => _currentUser?.OperatorLevel ?? EnOperatorLevel.None;

        public OperatorJoystickSpeedLevel OperatorJoystickSpeedLevel => _currentUser?.JoystickSpeedLevel ?? OperatorJoystickSpeedLevel.Zero;

        /// <summary>
        /// True when the current user has the level; else a user whose group has it must log on (the
        /// current user stays).
        /// </summary>
        public bool TemporarilyElevateToOperatorLevel(EnOperatorLevel operatorLevel, Window owner)
        {
            // Relies on the enum order, so a higher level covers every lower one.
            if (OperatorLevel >= operatorLevel)
            {
                return true;
            }
            var logon = new WindowLogonUser(owner, operatorLevel);
            // ShowDialog yields true only for a confirmed logon. Cancelling or closing gives false
            // or null, and both come back as false.
            return logon.ShowDialog() == true;
        }

        /// <summary>
        /// The level needed to clear the error: the error override table's, else the exception's own.
        /// </summary>
        public EnOperatorLevel GetOperatorLevelForException(Exception e)
        {
            // Only application exceptions are looked up for an error handling level; any other
            // exception needs level None.
            if (e is WELRORAApplicationException ex)
            {
                // Only the last out value is kept, and the others are discarded.
                MainWindow.DetermineErrorHandlingParameters(ex, out _, out _, out _, out _, out _, out EnOperatorLevel level);
                return level;
            }
            return EnOperatorLevel.None;
        }

        public IMethod CurrentlySelectedMethod
        {
            get { return _currentlySelectedMethod; }
            set
            {
                // For an interface this is a reference comparison, so a different but equal method
                // object still notifies.
                if (_currentlySelectedMethod != value)
                {
                    _currentlySelectedMethod = value;
                    OnPropertyChanged(nameof(CurrentlySelectedMethod));
                }
            }
        }

        public RCOD_Resultcodes ResultCode
        {
            get { return _resultCode; }
            set
            {
                // Notifies only on an actual change; the same holds for the percentage and barcode
                // properties below.
                if (_resultCode != value)
                {
                    _resultCode = value;
                    OnPropertyChanged(nameof(ResultCode));
                }
            }
        }

        ISPCResultcode IMachineParameters.ResultCode
        {
            get { return _resultCode; }
            // Going through ResultCode keeps the change notification. A value of another
            // ISPCResultcode type makes this cast throw InvalidCastException.
            set { ResultCode = (RCOD_Resultcodes)value; }
        }

        public byte? ResultcodePercentage
        {
            get { return _resultcodePercentage; }
            set
            {
                // The comparison is lifted: null to null is no change, while null to 0 is.
                if (_resultcodePercentage != value)
                {
                    _resultcodePercentage = value;
                    OnPropertyChanged(nameof(ResultcodePercentage));
                }
            }
        }

        /// <summary>The last barcode read for an automation (parsed with <see cref="AutomationBarcodeParser"/>).</summary>
        public string AutomationBarcode
        {
            get { return _automationBarcode; }
            set
            {
                if (_automationBarcode != value)
                {
                    _automationBarcode = value;
                    OnPropertyChanged(nameof(AutomationBarcode));
                }
            }
        }

        public string AutomationBarcodeParser
        {
            // Kept in the user settings, unlike AutomationBarcode, which lives only in this
            // object.
            get { return Settings.Default.AutomationBarcodeParser; }
            set
            {
                if (Settings.Default.AutomationBarcodeParser != value)
                {
                    Settings.Default.AutomationBarcodeParser = value;
                    OnPropertyChanged(nameof(AutomationBarcodeParser));
                }
            }
        }

        /// <summary>
        /// Looked up through the Context singleton on every access instead of being held here.
        /// </summary>
        public ITesterRepository repository => Context.GetInstance().TesterRepository;

        #endregion

        #region Injected services

        /// <summary>
        /// Set only through Inject, and null until the matching overload has been called.
        /// </summary>
        public ILookupRecipeNameService LookupRecipeNameService { get; private set; }
        public IBarcodeScanner barcodeScanner { get; private set; }
        public IDynamicCalibrationEvaluator DynamicCalibrationEvaluator { get; private set; }
        public ILookupMethodNameService LookupMethodNameService { get; private set; }
        public IEvaluator Evaluator { get; private set; }
        public IExternalInputTrigger ExternalInputTrigger { get; private set; }
        public IPostMeasurementAction PostMeasurementAction { get; private set; }
        public List<IMethod> AvailableMethodTypes { get; private set; }
        public List<ISPCDataExport> AvailableExportTypes { get; private set; }
        public List<MethodTypeCache> CachedMethodTypes { get; private set; }
        public IWaferLoader WaferLoader { get; private set; }
        public IGraphEngine GraphEngine { get; private set; }

        /// <summary>The automation result exporters the plug-ins offer (composed by the main window).</summary>
        [ImportMany]
        public List<IExportAutomationResult> ExportAutomationResults { get; set; }

        /// <summary>
        /// Overloads are chosen by the argument's static type. Each call replaces the earlier
        /// value, and passing null clears it.
        /// </summary>
        public void Inject(ILookupRecipeNameService lookupRecipeNameService) { LookupRecipeNameService = lookupRecipeNameService; }
        public void Inject(IBarcodeScanner scanner) { barcodeScanner = scanner; }
        public void Inject(IDynamicCalibrationEvaluator dynamicCalibrationEvaluator) { DynamicCalibrationEvaluator = dynamicCalibrationEvaluator; }
        public void Inject(ILookupMethodNameService lookupMethodNameService) { LookupMethodNameService = lookupMethodNameService; }
        public void Inject(IEvaluator evaluator) { Evaluator = evaluator; }
        public void Inject(IExternalInputTrigger externalInputTrigger) { ExternalInputTrigger = externalInputTrigger; }
        public void Inject(IPostMeasurementAction postMeasurementAction) { PostMeasurementAction = postMeasurementAction; }
        /// <summary>
        /// The three list overloads differ only in element type, so the argument must be typed as
        /// List&lt;IMethod&gt; to reach this one.
        /// </summary>
        public void Inject(List<IMethod> methodTypes) { AvailableMethodTypes = methodTypes; }
        public void Inject(List<ISPCDataExport> exportTypes) { AvailableExportTypes = exportTypes; }
        public void Inject(List<MethodTypeCache> cachedMethodTypes) { CachedMethodTypes = cachedMethodTypes; }
        public void Inject(IWaferLoader waferLoader) { WaferLoader = waferLoader; }
        public void Inject(IGraphEngine graphEngine) { GraphEngine = graphEngine; }

        /// <summary>
        /// False until a scanner has been injected, or after null was injected.
        /// </summary>
        public bool BarcodeScannerAvailable => barcodeScanner != null;

        /// <summary>With <see cref="Settings.ExportSPC"/>: each result is formatted as an SPC line ...</summary>
        public ISPCFormatter SpcFormatter => Settings.Default.ExportSPC ? (_spcFormatter ?? (_spcFormatter = new SimpleSPCFormatter())) : null;

        /// <summary>... and appended to SPCExport.txt in the export folder.</summary>
        public ISPCExporter SpcExporter => Settings.Default.ExportSPC ? (_spcExporter ?? (_spcExporter = new SimpleFileSPCExporter(Path.Combine(ExportDir, "SPCExport.txt")))) : null;

        #endregion

        #region User settings

        /// <summary>
        /// The only writable setting in this group, and its setter raises no PropertyChanged.
        /// </summary>
        public bool StartupAsWelroraUser { get { return Settings.Default.StartupAsWelroraUser; } set { Settings.Default.StartupAsWelroraUser = value; } }
        /// <summary>
        /// These read Settings.Default on each access, so a changed setting is seen at once but is
        /// not announced.
        /// </summary>
        public bool EnableMethodGroups => Settings.Default.EnableMethodGroups;
        public bool FilterOnTester => Settings.Default.FilterOnTester;
        public bool FilterOnUserGroup => Settings.Default.FilterOnUserGroup;
        public bool FormSelectsMethod => Settings.Default.FormSelectsMethod;
        public bool DisableFilterMethodsOnSensor => Settings.Default.DisableFilterMethodsOnSensor;
        public bool AlwaysRetainLatestFormEntries => Settings.Default.AlwaysRetainLatestFormEntries;
        public bool LimitNrofrecords => Settings.Default.LimitNrofrecords;
        public int Nrofrecords => Settings.Default.Nrofrecords;
        public bool LimitNrSamples => Settings.Default.LimitNrSamples;
        public int NrSamples => Settings.Default.NrSamples;
        public bool TakePictureOfFailedMeasurements => Settings.Default.TakePictureOfFailedMeasurements;
        public bool TakePictureOfAllMeasurements => Settings.Default.TakePictureOfAllMeasurements;
        public bool ShowAxisChoiceForHysteresisGraph => Settings.Default.ShowAxisChoiceForHysteresisGraph;
        public bool EnableFootSwitch => Settings.Default.EnableFootSwitch;
        public bool IsPictureFormatPng => Settings.Default.IsPictureFormatPng;
        public int JpegQuality => Settings.Default.JpegQuality;
        public bool PressingTestButtonWhileTestingImpliesAbort => Settings.Default.PressingTestButtonWhileTestingImpliesAbort;
        public bool ContinueRepetitionTestWhenAborted => Settings.Default.ContinueRepetitionTestWhenAborted;
        public bool RecordVideoOfEachTest => Settings.Default.RecordVideoOfEachTest;
        public bool CompressMeasurementFiles => Settings.Default.CompressMeasurementFiles;
        public bool QuickGrading => Settings.Default.QuickGrading;
        public bool ConfirmBeforeClose => Settings.Default.ConfirmBeforeClose;
        public bool ResultcodeNotPreselected => Settings.Default.ResultcodeNotPreselected;

        /// <summary>Wire detection by image processing in automations (not stored).</summary>
        public bool WireDetect
        {
            get { return _wireDetect; }
            // Notifies on every set, even when the value is unchanged; the report name setters
            // below do the same.
            set { _wireDetect = value; OnPropertyChanged(nameof(WireDetect)); }
        }

        public string MeasurementsReportName
        {
            get { return Settings.Default.MeasurementsReportName; }
            set { Settings.Default.MeasurementsReportName = value; OnPropertyChanged(nameof(MeasurementsReportName)); }
        }

        public string GRRReportName
        {
            get { return Settings.Default.GRRReportName; }
            set { Settings.Default.GRRReportName = value; OnPropertyChanged(nameof(GRRReportName)); }
        }

        public string CalibrationReportName
        {
            get { return Settings.Default.CalibrationReportName; }
            set { Settings.Default.CalibrationReportName = value; OnPropertyChanged(nameof(CalibrationReportName)); }
        }

        /// <summary>The name of the selected algorithm, as stored.</summary>
        public string SelectedAlgorithmToDetermineConcentricityCorrectionParameter => Settings.Default.SelectedAlgorithmToDetermineConcentricityCorrectionParameter;

        /// <summary>
        /// The algorithm object lives only in this instance, and its name goes to the settings.
        /// After a restart the stored name is still there, while this property stays null until it
        /// is set again.
        /// </summary>
        public IDetermineConcentricityCorrectionParameters SelectedAlgorithmToDetermineConcentricityCorrectionParameters
        {
            get { return _selectedAlgorithm; }
            set
            {
                _selectedAlgorithm = value;
                // A null algorithm stores a null name.
                Settings.Default.SelectedAlgorithmToDetermineConcentricityCorrectionParameter = value?.Name;
                OnPropertyChanged(nameof(SelectedAlgorithmToDetermineConcentricityCorrectionParameters));
            }
        }

        #endregion

        #region Pictures and cameras

        public string GetPictureExtension()
        {
            // Only two formats exist: PNG when the setting is on, otherwise JPEG.
            return IsPictureFormatPng ? ".png" : ".jpg";
        }

        /// <summary>A file in <see cref="PictureDir"/> named after the current time, with the picture extension.</summary>
        public string SuggestMediaFilename()
        {
            // The name comes from the local time, formatted by Utils for file names.
            return Path.Combine(PictureDir, Utils.FormatDateTimeForFileName(DateTime.Now) + GetPictureExtension());
        }

        /// <summary>The measurement picture name's additional info (an XML text kept in Config).</summary>
        public string AdditionalInfoForMeasurement =>
            Config.AdditionalPathInformation == null ? null : Utils.ByteArrayToString(Config.AdditionalPathInformation);

        public WINDOWPLACEMENT GetCameraSpecificWindowPlacement(string cameraSerialNumber)
        {
            // A null serial number is looked up as the empty string. An unknown camera yields
            // default(WINDOWPLACEMENT).
            return Config.CameraSpecificStorages.TryGetValue(cameraSerialNumber ?? string.Empty, out var storage)
                ? storage.WindowPlacement : default(WINDOWPLACEMENT);
        }

        public void SetCameraSpecificWindowPlacement(string cameraSerialNumber, WINDOWPLACEMENT windowPlacement)
        {
            // Stored through Config, which holds the camera storages.
            Config.SetCameraSpecificWindowPlacement(cameraSerialNumber, windowPlacement);
        }

        #endregion

        #region Sensor specific storage

        /// <summary>The sensor's storage in Config; a sensor seen for the first time gets a new one.</summary>
        public SensorSpecificStorage GetSensorSpecificStorage(string serialNumber)
        {
            // Looking up an unknown serial adds an entry to Config, so even reading methods change
            // the configuration that Store writes.
            if (!Config.SensorSpecificStorages.TryGetValue(serialNumber, out var storage))
            {
                storage = new SensorSpecificStorage();
                // Kept under the serial number, so later calls get this same object.
                Config.SensorSpecificStorages[serialNumber] = storage;
            }
            return storage;
        }

        public ISensorSpecificInfo GetSensorSpecificInfo(string serialNumber)
        {
            // Returns the same storage object as GetSensorSpecificStorage, creating it if needed.
            return GetSensorSpecificStorage(serialNumber);
        }

        public BaseXYZPVector GetSensorSpecificOffsetFromToolToCamera(string serialNumber, StagePosition stagePosition)
        {
            var storage = GetSensorSpecificStorage(serialNumber);
            // Only the four camera positions have an offset; any other position throws
            // ArgumentOutOfRangeException.
            switch (stagePosition)
            {
                case StagePosition.CameraLeft: return storage.OffsetFromToolToCameraLeft;
                case StagePosition.CameraRight: return storage.OffsetFromToolToCameraRight;
                case StagePosition.CameraLeftLeft: return storage.OffsetFromToolToCameraLeftLeft;
                case StagePosition.CameraRightRight: return storage.OffsetFromToolToCameraRightRight;
                default: throw new ArgumentOutOfRangeException(nameof(stagePosition), stagePosition, "no camera position");
            }
        }

        /// <summary>
        /// Takes the position first and the serial number second, the reverse of the getter.
        /// </summary>
        public void SetSensorSpecificOffsetFromToolToCamera(StagePosition stagePosition, string serialNumber, BaseXYZPVector offset)
        {
            switch (stagePosition)
            {
                case StagePosition.CameraLeft: Config.SetSensorSpecificOffsetsFromToolToCameraLeft(serialNumber, offset); break;
                case StagePosition.CameraRight: Config.SetSensorSpecificOffsetsFromToolToCameraRight(serialNumber, offset); break;
                case StagePosition.CameraLeftLeft: Config.SetSensorSpecificOffsetsFromToolToCameraLeftLeft(serialNumber, offset); break;
                case StagePosition.CameraRightRight: Config.SetSensorSpecificOffsetsFromToolToCameraRightRight(serialNumber, offset); break;
                default: throw new ArgumentOutOfRangeException(nameof(stagePosition), stagePosition, "no camera position");
            }
        }

        private static bool EnabledPosition(SensorSpecificPosition position, out BasePELVILIAVector vector)
        {
            // The vector is passed out even when the position is disabled, so callers must go by
            // the return value. A null position gives a null vector.
            vector = position?.Vector;
            // An enabled position without a vector also returns false.
            return position != null && position.Enabled && vector != null;
        }

        public bool GetSensorSpecificInitialPosition(string sensorSerialNumber, out BasePELVILIAVector vector)
        {
            return EnabledPosition(GetSensorSpecificStorage(sensorSerialNumber).InitialPosition, out vector);
        }

        public bool GetSensorSpecificUnloadPosition(string sensorSerialNumber, out BasePELVILIAVector vector)
        {
            return EnabledPosition(GetSensorSpecificStorage(sensorSerialNumber).UnloadPosition, out vector);
        }

        public bool GetSensorSpecificCleanPositionAndParameters(string sensorSerialNumber, out BasePELVILIAVector vector, out CleanToolProcedureParameters parameters)
        {
            var storage = GetSensorSpecificStorage(sensorSerialNumber);
            // The clean parameters are returned whether or not the clean position is enabled.
            parameters = storage.CleanToolProcedureParameters;
            return EnabledPosition(storage.CleanPosition, out vector);
        }

        public void GetAvailabilitySensorSpecificSpecialPositions(string sensorSerialNumber, out bool sensorHasInitialPosition, out bool sensorHasUnloadPosition, out bool sensorHasCleanPosition)
        {
            // The first of these calls may create the sensor's storage, and the other two then
            // find the same entry.
            sensorHasInitialPosition = GetSensorSpecificInitialPosition(sensorSerialNumber, out _);
            sensorHasUnloadPosition = GetSensorSpecificUnloadPosition(sensorSerialNumber, out _);
            sensorHasCleanPosition = GetSensorSpecificCleanPositionAndParameters(sensorSerialNumber, out _, out _);
        }

        #endregion

        #region Sanity check, report

        /// <summary>Logs the configuration and every folder that does not exist.</summary>
        public void SanityCheck()
        {
            // Only logs through Trace; nothing is created or repaired.
            Trace.WriteLine(Config.GetAppConfig());
            // Recomputes the folder list, so configured folders are checked as they stand now.
            foreach (var dir in AllDirectories.Where(d => !Directory.Exists(d)))
            {
                Trace.WriteLine(string.Format("{0}: folder '{1}' does not exist", nameof(MachineParameters), dir));
            }
        }

        public void ReportConfiguration(XmlWriter writer)
        {
            // Writes one MachineParameters element with a child per value. XmlWriter escapes the
            // configuration text when it is written as an element value.
            writer.WriteStartElement(nameof(MachineParameters));
            writer.WriteElementString(nameof(ConfigFile), ConfigFile);
            writer.WriteElementString(nameof(BaseDir), BaseDir);
            // Folder values are resolved when this runs, defaults included.
            writer.WriteElementString(nameof(ResultsDir), ResultsDir);
            writer.WriteElementString(nameof(PictureDir), PictureDir);
            writer.WriteElementString(nameof(ResultcodeImagesDir), ResultcodeImagesDir);
            writer.WriteElementString(nameof(Config), Config.GetAppConfig());
            writer.WriteEndElement();
        }

        #endregion
    }
}
