/*
 * Runs a brightness calibration of a dimmable light for one camera. The user sets a brightness,
 * records entries, computes statistics over the recorded values, and writes the averaged factor
 * into the dimmer. The constructor wires the dimmer, the camera settings service and the report
 * generator, then starts a fresh CalibrationDataBrightness with an empty entry list.
 * CalibrationEntries is the list the user edits, and RecalculateCalibrationData copies it into
 * CalibrationData, so reports and saved JSON files see only what the last recalculation copied.
 * ToggleCalibrationMode turns the dimmer's calibration off or on, and unloading the view turns it
 * back on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;

using WELRORA.UtilsManaged;
using WELRORA.Calibration;

using WELRORA.SigmaInterfaces;

using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.SerializationService.Helper;

using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.Lights.DimmableLight.ServiceUI;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.MVVM.Commands;

using WELRORA.Statistics;



namespace WELRORA.Lights.Calibration.UI.ViewModels
{    
    public class ViewModelCalibrateBrightness : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Each prefix is joined with the camera serial number and light type in the constructor,
        /// giving base names such as "CalibrationBrightness_{serial}_{lightType}".
        /// </summary>
        private const string PrefixCalibrationBrightness = "CalibrationBrightness";
        private const string PrefixGrrBrightness = "GRRBrightness";

        /// <summary>
        /// Full-scale brightness that the light is driven to when calibration mode is entered.
        /// </summary>
        private const double MaxLightBrightness = 1.0;

        #endregion

        #region Readonly Fields

        private readonly BackwardsCompatibleXmlReader _backwardsCompatibleXmlReader;
        private readonly ICameraManagementServiceUi _cameraManagementService;
        private readonly II2CDimmableLightServiceUi _dimmableLight;

        private readonly CalibrationProperties _calibrationProperties;
        private readonly ICalibrationReportGenerator _reportGenerator;

        private readonly ISerializationServiceUi _jsonSerializer;
        private readonly IDialogServiceUi _dialogService;

        /// <summary>
        /// Both base names are fixed at construction, so a later change to CameraSerialNumber does
        /// not change the names of saved files.
        /// </summary>
        private readonly string _baseNameCalibration;
        private readonly string _baseNameGrr;
        /// <summary>
        /// Folder under the application base directory, used as the start folder of the open
        /// dialogs and as the target of every save.
        /// </summary>
        private readonly string _directoryCalibrationReports = Path.Combine(Utils.BaseDir, "CameraCalibrationReports");

        #endregion


        #region Fields

        private string _cameraSerialNumber;

        /// <summary>
        /// Mirrors CalibrationData.Pass after each statistics update.
        /// </summary>
        private bool _isCalibrationDataValid;
        private double _averageBrightnessFactor;

        private CalibrationDataBrightness _calibrationData;
        private ObservableCollection<CalibrationEntryBrightness> _calibrationEntries;
        private double _brightness;
        #endregion

        #region Properties
        public ICommand ToggleCalibrationModeCommand { get; private set; }
        public ICommand NewCalibrationEntryCommand { get; private set; }
        public ICommand AddCalibrationEntryCommand { get; private set; }
        public ICommand DeleteSelectedEntryCommand { get; private set; }
        public ICommand SaveCalibrationResultCommand { get; private set; }
        public ICommand CalculateCalibrationCommand { get; private set; }
        public ICommand PrintReportCalibrationCommand { get; private set; }
        public ICommand EditReportCalibrationCommand { get; private set; }
        public ICommand SaveCalibrationCommand { get; private set; }
        public ICommand OpenCalibrationCommand { get; private set; }

        public ICommand PrintReportGrrCommand { get; private set; }
        public ICommand EditReportGrrCommand { get; private set; }
        public ICommand SaveGrrCommand { get; private set; }
        public ICommand OpenGrrCommand { get; private set; }

        public ICommand UnloadedCommand { get; private set; }
        #endregion

        public string TesterSerialNumber => _calibrationProperties?.TesterSerialNumber;
        public string CameraSerialNumber
        {
            get { return _cameraSerialNumber; }
            set { SetProperty(ref _cameraSerialNumber, value); }
        }
        public double TargetBiasPlus3SigmaFraction { get; set; }
        /// <summary>
        /// Calibration mode here means the dimmer's own calibration is disabled, so this is true
        /// when IsCalibrationEnabled returns false. Only ToggleCalibrationMode raises a change
        /// notification for it.
        /// </summary>
        public bool IsInCalibrationMode => !_dimmableLight.GetDimmer().IsCalibrationEnabled();
        public bool IsCalibrationDataValid
        {
            get => _isCalibrationDataValid;
            private set => SetProperty(ref _isCalibrationDataValid, value);
        }
        public double AverageBrightnessFactor
        {
            get => _averageBrightnessFactor;
            private set => SetProperty(ref _averageBrightnessFactor, value);
        }
    
        /// <summary>
        /// Reads through whichever CalibrationData is current, so it follows NewCalibrationEntry
        /// and opened files.
        /// </summary>
        public ICalibrationToolSet LuxMeter => CalibrationData.LuxMeter;

        public CalibrationDataBrightness CalibrationData
        {
            get => _calibrationData;
            set
            {
                // The comparison is by reference, so changes to the same instance's contents, as
                // made by RecalculateCalibrationData, raise no notification.
                if (!ReferenceEquals(_calibrationData, value))
                {
                    _calibrationData = value;
                    OnPropertyChanged(nameof(CalibrationData));
                }
            }
        }

        public ObservableCollection<CalibrationEntryBrightness> CalibrationEntries
        {
            get => _calibrationEntries;
            set
            {
                if (!ReferenceEquals(_calibrationEntries, value))
                {
                    _calibrationEntries = value;
                    OnPropertyChanged(nameof(CalibrationEntries));
                }
            }
        }
        
        /// <summary>
        /// The setter sends every changed value straight to the dimmer. Exact double equality means
        /// that setting the same value again does not dim again.
        /// </summary>
        public double Brightness
        {
            get => _brightness;
            set
            {
                if (!_brightness.Equals(value))
                {
                    _brightness = value;
                    _dimmableLight.GetDimmer().Dim(_brightness);
                    OnPropertyChanged(nameof(Brightness));
                }
            }
        }
        #region Ctors

        public ViewModelCalibrateBrightness(
            ICameraManagementServiceUi cameraManagementService,
            II2CDimmableLightServiceUi dimmableLight,
            CalibrationProperties calibrationProperties,
            ICalibrationReportGenerator reportGenerator,
            string cameraSerialNumber)
        {
            _cameraManagementService = cameraManagementService;
            _dimmableLight = dimmableLight;
            _calibrationProperties = calibrationProperties;
            _reportGenerator = reportGenerator;

            // These helpers are created here and are not passed in like the other services.
            _backwardsCompatibleXmlReader = new BackwardsCompatibleXmlReader();

            _jsonSerializer = new SerializationServiceUi();
            _dialogService = new DialogServiceUi();
            CameraSerialNumber = cameraSerialNumber;
            // _brightness starts at 0, so a current factor of, for example, 0.6 goes through the
            // setter and calls Dim(0.6) once, while a factor of 0 calls Dim not at all.
            Brightness = _dimmableLight.GetDimmer().GetCurrentBrightnessFactor();

            _dialogService.Initialize("Condor Sigma", "WELRORA");
            _jsonSerializer.Initialize(SerializationType.Json);

            // The camera and light part is shared by the calibration and GR&R base names, so both
            // kinds of file for this camera and light sort together.
            var cameraAndLightTypeContribution = $"{cameraSerialNumber}_{_dimmableLight.GetLightType()}";
            _baseNameCalibration = $"{PrefixCalibrationBrightness}_{cameraAndLightTypeContribution}";
            _baseNameGrr = $"{PrefixGrrBrightness}_{cameraAndLightTypeContribution}";

            InitializeCommands();
            
            // The collection must exist before NewCalibrationEntry runs, because that method only
            // clears it. NewCalibrationEntry also builds the first CalibrationData from the dimmer
            // and the calibration properties set above.
            CalibrationEntries = new ObservableCollection<CalibrationEntryBrightness>();
            NewCalibrationEntry();
        }

        private void InitializeCommands()
        {
            ToggleCalibrationModeCommand = new RelayCommand(ToggleCalibrationMode);
            NewCalibrationEntryCommand = new RelayCommand(NewCalibrationEntry);
            AddCalibrationEntryCommand = new RelayCommand(AddCalibrationEntry);
            // DeleteSelectedEntry is called once here and returns the action. The command
            // parameter passed to it is the entry to remove.
            DeleteSelectedEntryCommand = new DelegateCommand(DeleteSelectedEntry());
            SaveCalibrationResultCommand = new RelayCommand(SaveCalibrationResult);
            CalculateCalibrationCommand = new RelayCommand(CalculateCalibration);
            PrintReportCalibrationCommand = new RelayCommand(PrintReportCalibration);
            EditReportCalibrationCommand = new RelayCommand(EditReportCalibration);
            SaveCalibrationCommand = new RelayCommand(SaveCalibration);
            OpenCalibrationCommand = new RelayCommand(OpenCalibration);

            PrintReportGrrCommand = new RelayCommand(PrintReportGrr);
            EditReportGrrCommand = new RelayCommand(EditReportGrr);
            SaveGrrCommand = new RelayCommand(SaveGrr);
            OpenGrrCommand = new RelayCommand(OpenGrr);

            UnloadedCommand = new RelayCommand(OnUnload);
        }

        #endregion

        /// <summary>
        /// Turns the dimmer's calibration back on when the view unloads, so the disabled state set
        /// by ToggleCalibrationMode does not outlast the view.
        /// </summary>
        private void OnUnload()
        {
            _dimmableLight.GetDimmer().EnableCalibration();
        }

        #region Commands

        private void OpenCalibration()
        {
            // OpenReport ignores a null or empty path, so no extra check is needed here.
            var fileName = _dialogService.GetFilePathDialog("Select calibration file", "",
                "Calibration file (*.xml, *.json)|*.xml;*.json|All files (*.*)|*.*", "*.*",
                false, _directoryCalibrationReports);

            OpenReport(fileName);
        }

        private void OpenGrr()
        {
            // The file pattern limits the list to files whose names start with this camera's and
            // light's GR&R base name.
            var filter = $"GR&R file ({_baseNameGrr}_*.xml, {_baseNameGrr}_*.json)|{_baseNameGrr}*.xml;{_baseNameGrr}*.json|All files (*.*)|*.*";
            var fileName = _dialogService.GetFileDialog(_directoryCalibrationReports, filter, "*.*");

            OpenReport(fileName);
        }

        private void OpenReport(string fileName)
        {
            //Don't do anything if a file has not been selected
            if (string.IsNullOrEmpty(fileName))
                return;

            //Don't do anything if the file does not exist
            if (!File.Exists(fileName))
                return;

            //Deserialize file
            var ext = Path.GetExtension(fileName);
            // The extension check is case-sensitive. Any other extension leaves CalibrationData
            // unchanged, and the entry list is then reloaded from the current data.
            if (ext.Equals(".json"))
            {
                CalibrationData = _jsonSerializer.Deserialize<CalibrationDataBrightness>(fileName);
            }
            else if (ext.Equals(".xml"))
            {
                using (var reader = XmlReader.Create(fileName))
                {
                    // Moves past the root start tag so that the backwards-compatible reader begins
                    // at the root's content. XmlReader throws here if the file does not start with
                    // an element.
                    reader.ReadStartElement();
                    CalibrationData = _backwardsCompatibleXmlReader.ReadCalibrationDataBrightnessXml(reader);
                }
            }

            //Set values in UI
            CalibrationEntries = new ObservableCollection<CalibrationEntryBrightness>(CalibrationData.CalibrationEntries);

            // Reports only the file name without folder or extension.
            Utils.ReportProgress($"Opened '{Path.GetFileNameWithoutExtension(fileName)}'");
        }

        private void SaveGrr()
        {
            // The file is named after CalibrationData.Time, which is set when the data is created
            // or loaded, not when it is saved. Saving the same data twice therefore targets the
            // same path.
            var tmpTime = CalibrationData.Time;

            //CAUTION!: This also updates "CalibrationData.CalibrationEntries" for use by the report!
            RecalculateCalibrationData();

            var fileName = Path.Combine(_directoryCalibrationReports, $"{_baseNameGrr}_{Utils.FormatDateTimeForFileName(tmpTime)}");
            fileName = Path.ChangeExtension(fileName, ".json");
            // Unlike SaveCalibration, no progress message is reported after writing.
            _jsonSerializer.Serialize(fileName, CalibrationData);
        }

        private void EditReportGrr()
        {
            ShowReportGrr(true);
        }

        private void PrintReportGrr()
        {
            ShowReportGrr(false);
        }

        /// <summary>
        /// No recalculation happens here, so the GR&amp;R report shows CalibrationData as of the
        /// last save, calculation or calibration report. No previous data is passed.
        /// </summary>
        private void ShowReportGrr(bool edit)
        {
            var file = Path.Combine(Utils.BaseDir, "Reports", "ReportGenericGRR.mrt");

            _reportGenerator.ShowCalibrationReport(file, "GR&R of brightness", "lux",
                previousCalibrationData: null, 
                calibrationData: CalibrationData,
                edit);
        }

        private void SaveCalibration()
        {
            // As in SaveGrr, the file name comes from the data's creation or load time, and the
            // entries are copied in before serializing.
            var tmpTime = CalibrationData.Time;

            //CAUTION: This also updates "CalibrationData.CalibrationEntries" for use by the report!
            RecalculateCalibrationData();

            var fileName = Path.Combine(_directoryCalibrationReports, $"{_baseNameCalibration}_{Utils.FormatDateTimeForFileName(tmpTime)}");
            fileName = Path.ChangeExtension(fileName, ".json");
            
            _jsonSerializer.Serialize(fileName, CalibrationData);
            Utils.ReportProgress($"Saved '{Path.GetFileNameWithoutExtension(fileName)}'");
        }

        private void EditReportCalibration()
        {
            ShowReportCalibration(true);
        }

        private void PrintReportCalibration()
        {
            ShowReportCalibration(false);
        }

        /// <summary>
        /// Recalculation runs before the null check, so CalibrationData is already updated even
        /// when the exception below is thrown.
        /// </summary>
        private void ShowReportCalibration(bool edit)
        {
            //CAUTION: This should be called before showing the report because it also updates "CalibrationData.CalibrationEntries" for use by the report!
            RecalculateCalibrationData();

            var file = Path.Combine(Utils.BaseDir, "Reports", "ReportLightIntensityCalibration.mrt");

            if (_reportGenerator == null)
                throw new Exception("There seems to be no module that implements generating a report");

            _reportGenerator.ShowCalibrationReport(file, "Calibration of brightness", "lux",
                previousCalibrationData: null,
                calibrationData: CalibrationData,
                edit);
        }

        /// <summary>
        /// Two statistics passes run: the first uses the mode-dependent target from
        /// RecalculateCalibrationData, and the second uses target 0 and overwrites Statistics and
        /// Pass. The final Pass and IsCalibrationDataValid therefore come from the target-0 pass.
        /// </summary>
        private void CalculateCalibration()
        {
            RecalculateCalibrationData();
            UpdateAvgBrightnessFactor();
        }

        #endregion

        #region Update Calibration Methods

        /// <summary>
        /// The entry check runs first and throws before any statistics are replaced. Only the Value
        /// of each entry is fed into the statistics, in list order.
        /// </summary>
        private void UpdateStatistics(double targetValue)
        {
            CheckValidityCalibrationEntries();

            var list = CalibrationEntries.Select(entry => entry.Value).ToList();
            CalibrationData.Statistics = new GeneralStatistics(targetValue, list);
            // bias3sigmaperc is divided by 100 to compare it with the fraction. A value of 4 gives
            // 0.04 <= 0.05, which passes with the default fraction, while 6 gives 0.06, which
            // fails.
            CalibrationData.Pass = CalibrationData.Statistics.bias3sigmaperc / 100.0 <= CalibrationData.TargetBiasPlus3SigmaFraction;
            IsCalibrationDataValid = CalibrationData.Pass;
        }

        /// <summary>
        /// The first entry sets the reference intensity, and every later entry must equal it
        /// exactly. An empty or single-entry list always passes.
        /// </summary>
        private void CheckValidityCalibrationEntries()
        {
            double lastTargetLightIntensity = 0;
            for (int i = 0; i < CalibrationEntries.Count; i++)
            {
                if (i == 0)
                {
                    lastTargetLightIntensity = CalibrationEntries[0].TargetLightIntensity;
                }
                else if (!CalibrationEntries[i].TargetLightIntensity.Equals(lastTargetLightIntensity))
                {
                    throw new Exception("During calibration or GR&R the target light intensity should not change");
                }
            }
        }

        /// <summary>
        /// Only this method sets AvgBrightnessFactor, from the average of the entry values computed
        /// against target 0.
        /// </summary>
        private void UpdateAvgBrightnessFactor()
        {
            //CAUTION!: We use a target value of 0 so that we can use the calculated average as calibration grayscale value
            //          This is used to be able to easily compare/use the costumer's calibration value.
            UpdateStatistics(0);
            
            CalibrationData.AvgBrightnessFactor = CalibrationData.Statistics.Avg;
            AverageBrightnessFactor = CalibrationData.AvgBrightnessFactor;
        }
        
        #endregion

        /// <summary>
        /// Both dimmer values are set before SaveSettings, so the saved settings include them. The
        /// factor is whatever CalibrationData holds: the one last computed by CalculateCalibration,
        /// or the one loaded from an opened file.
        /// </summary>
        private void SaveCalibrationResult()
        {
            _dimmableLight.GetDimmer().SetBrightnessCalibrationFactor(CalibrationData.AvgBrightnessFactor);
            _dimmableLight.GetDimmer().SetCalibrationTargetLightIntensity(CalibrationData.TargetLightIntensity);
            _cameraManagementService.SaveSettings();
        }

        #region Update CalibrationEntries Methods

        /// <summary>
        /// Returns a closure for DelegateCommand. A parameter that is not a
        /// CalibrationEntryBrightness is ignored.
        /// </summary>
        private Action<object> DeleteSelectedEntry()
        {
            return x =>
            {
                if (x is CalibrationEntryBrightness calibrationEntryObject)
                {
                    CalibrationEntries.Remove(calibrationEntryObject);
                    RenumberCalibrationEntries();
                }
            };
        }

        /// <summary>
        /// Renumbers from 0 in list order. After the second of three entries numbered 1, 2 and 3 is
        /// deleted, the two that remain become 0 and 1.
        /// </summary>
        private void RenumberCalibrationEntries()
        {
            var index = 0;
            foreach (var calibrationEntryObject in CalibrationEntries)
            {
                calibrationEntryObject.Index = index++;
            }
        }

        private void AddCalibrationEntry()
        {
            // The constructor creates the entries collection; NewCalibrationEntry only clears an
            // existing collection and never creates one, so a null collection is still handled here.
            if (CalibrationEntries == null)
                CalibrationEntries = new ObservableCollection<CalibrationEntryBrightness>();

            // Index is Count + 1 taken before the add, so with two entries the new one gets 3. The
            // value recorded is the current Brightness, and the target intensity comes from the
            // current CalibrationData. An opened file with a different target therefore makes the
            // next statistics update throw.
            CalibrationEntries.Add(new CalibrationEntryBrightness
            {
                Index = CalibrationEntries.Count + 1,
                Time = DateTime.Now,
                Value = Brightness,
                TargetLightIntensity = CalibrationData.TargetLightIntensity
            });
        }

        /// <summary>
        /// Starts a whole new data set despite the method's name: CalibrationData is replaced and
        /// the recorded entries are dropped.
        /// </summary>
        private void NewCalibrationEntry()
        {
            var tmpDateTime = DateTime.Now;
            // The due time is 365 days after the start, and the bias-plus-3-sigma limit defaults
            // to 0.05. CertificateId reads "{serial}_yyyyMMdd_HHmm" from the same timestamp.
            // Fields from the calibration properties stay null when no properties were given.
            CalibrationData = new CalibrationDataBrightness
            {
                Time = tmpDateTime,
                DueTime = tmpDateTime + TimeSpan.FromDays(365),
                TargetLightIntensity = _dimmableLight.GetDimmer().GetCalibrationTargetLightIntensity(),

                TargetBiasPlus3SigmaFraction = 0.05,

                SoftwareVersion = _calibrationProperties?.SoftwareVersion,
                UserName = _calibrationProperties?.UserName,
                TesterName = _calibrationProperties?.TesterName,
                TesterSerialNumber = _calibrationProperties?.TesterSerialNumber,
                CustomerName = _calibrationProperties?.CustomerName,
                CertificateId = $"{_cameraSerialNumber}_{tmpDateTime:yyyyMMdd_HHmm}",
                CameraSerialNumber = _cameraSerialNumber,

                LuxMeter = new CalibrationToolSet()
            };

            // Clears the existing collection instead of replacing it, so bindings keep the same
            // instance. The null check covers the call made before any collection exists.
            CalibrationEntries?.Clear();
        }
        #endregion

        private void ToggleCalibrationMode()
        {
            if (_dimmableLight == null)
            {
                return;
            }

            // Entering mode disables the dimmer's calibration and drives it to full scale. The
            // Brightness property is left unchanged here, so _brightness keeps its earlier value.
            if (_dimmableLight.GetDimmer().IsCalibrationEnabled())
            {
                //Enter calibration mode
                _dimmableLight.GetDimmer().DisableCalibration();
                _dimmableLight.GetDimmer()?.Dim(MaxLightBrightness);
            }
            else
            {
                //Leave calibration mode
                _dimmableLight.GetDimmer().EnableCalibration();

                //Restore current brightness
                Brightness = 1.0;
                // The Brightness setter dims only when the value changes, so this explicit call
                // makes sure the dimmer gets 1.0 in either case.
                _dimmableLight.GetDimmer()?.Dim(Brightness);
            }

            // Raised by hand because IsInCalibrationMode is read from the dimmer and has no field
            // of its own.
            OnPropertyChanged(nameof(IsInCalibrationMode));
        }

        /// <summary>
        /// CAUTION: This method needs to be applied BEFORE creating the report, since the report uses the values!
        ///          Should be called BEFORE saving the data too.
        /// </summary>
        private void RecalculateCalibrationData()
        {
            // Takes a copy, so later edits to the UI list reach reports and saves only after the
            // next recalculation.
            CalibrationData.CalibrationEntries = new List<CalibrationEntryBrightness>(CalibrationEntries);
            // The target is 1.0 outside calibration mode and 0.0 inside it.
            UpdateStatistics((!IsInCalibrationMode ? 1.0 : 0.0));
        }

    }
}
