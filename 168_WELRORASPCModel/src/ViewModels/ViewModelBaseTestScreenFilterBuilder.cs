using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.MeasurementResultStats;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCModel.Services;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using WELRORA.XceedDatagridExtensions;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Base of the test screen view model: the filter that selects the measurements to show
    /// (method, form, sensor, tester, all samples or the latest one, limits, matrix postfix), the
    /// measurements and samples found with it and their selection, the statistics and run
    /// statistics over them, and the tester events the screen follows.
    /// Setting a filter input builds the filter again (GenerateFilter), and once a filter has
    /// been built, a filter that changes loads the measurements again (LoadMeasurementsFromFilter).
    /// Inside WrapAroundSkipGenerateFilter inputs are set without either; the caller then builds
    /// the filter and loads itself.
    /// </summary>
    public abstract class ViewModelBaseTestScreenFilterBuilder : ViewModelTrendStatistics, IDisposable
    {
        private int _skipGenerateFilter;
        private string _filterString;
        private int? _methodNr;
        private int _formNr;
        private bool _allSamples = true;
        private int? _maxSamples;
        private int? _maxMeasurements;
        private string _sensorSerialNr;
        private IList<string> _matrixPostfix;
        private int _nrOfRepeats = 1;
        private int _nrOfPreLifts;
        private bool _enableTakePictureAfterMeasurement = true;
        private bool _enableStopMultipleMeasurementsAfterExternalTrigger;
        private ISPCMeasurement _selectedSPCMeasurement;
        private ISPCSample _selectedSPCSample;
        private List<ISPCResultcode> _resultCodes = new List<ISPCResultcode>();
        private MeasurementResultStatistics _measurementResultStatistics;
        private ViewModelSensorMethodFormSelector _vmSensorMethodForm;
        private bool _baseDisposed;

        protected IGroupDataProvider _groupdataprovider;

        protected ViewModelBaseTestScreenFilterBuilder(bool automationMode, IAutomationModelServices automationModelServices, bool grrMode)
        {
            AutomationMode = automationMode;
            AutomationModelServices = automationModelServices;
            GrrMode = grrMode;
            Tester = SPCModel.GetTester();
            MUAttached = Tester?.MeasurementUnit != null;

            ViewAvailableMeasurements = CollectionViewSource.GetDefaultView(AvailableMeasurements);
            ViewAvailableSamples = CollectionViewSource.GetDefaultView(AvailableSamples);
            SelectedSPCMeasurements.CollectionChanged += (s, e) => OnPropertyChanged(nameof(SelectedSPCMeasurements));

            if (Tester != null)
            {
                Tester.MuChanged += MeasurementUnit_Changed;
                Tester.ActiveSensorAssemblyChanged += Tester_ActiveSensorAssemblyChanged;
            }
        }

        #region Mode and machine

        public bool AutomationMode { get; }
        public bool GrrMode { get; }
        public IAutomationModelServices AutomationModelServices { get; }
        public ITester Tester { get; }

        /// <summary>
        /// Whether a measurement unit is attached to the tester; without one the sensors are
        /// those of the last unit, and a sensor change comes from the screen itself.
        /// </summary>
        public bool MUAttached { get; private set; }

        public bool IsWELRORAUser => _spcdataprovidersettings?.CurrentUser?.IsWELRORAUser ?? false;

        public Visibility ShowAxisChoiceForHysteresisGraph => (_spcdataprovidersettings?.ShowAxisChoiceForHysteresisGraph ?? false) ? Visibility.Visible : Visibility.Collapsed;

        public ViewModelSensorMethodFormSelector VMSensorMethodForm
        {
            get { return _vmSensorMethodForm; }
            protected set
            {
                _vmSensorMethodForm = value;
                OnPropertyChanged(nameof(VMSensorMethodForm));
            }
        }

        public ViewModelMeasurementGraph VMMeasurementGraph { get; } = new ViewModelMeasurementGraph();
        public ViewModelRunStatistics VMRunStatistics { get; } = new ViewModelRunStatistics();

        #endregion

        #region Filter

        /// <summary>
        /// The filter the measurements are selected with, as text; null before the first one is
        /// built, and set to null to have it built again.
        /// </summary>
        public string FilterString
        {
            get { return _filterString; }
            set
            {
                if (_filterString != value)
                {
                    _filterString = value;
                    OnPropertyChanged(nameof(FilterString));
                }
            }
        }

        public int? MethodNr
        {
            get { return _methodNr; }
            set { SetFilterInput(ref _methodNr, value, nameof(MethodNr)); }
        }

        public int FormNr
        {
            get { return _formNr; }
            set { SetFilterInput(ref _formNr, value, nameof(FormNr)); }
        }

        public override bool AllSamples
        {
            get { return _allSamples; }
            set { SetFilterInput(ref _allSamples, value, nameof(AllSamples)); }
        }

        /// <summary>
        /// Highest number of samples to show; null for all.
        /// </summary>
        public int? MaxSamples
        {
            get { return _maxSamples; }
            set { SetFilterInput(ref _maxSamples, value, nameof(MaxSamples)); }
        }

        /// <summary>
        /// Highest number of measurements to show; null for all.
        /// </summary>
        public int? MaxMeasurements
        {
            get { return _maxMeasurements; }
            set { SetFilterInput(ref _maxMeasurements, value, nameof(MaxMeasurements)); }
        }

        public string SensorSerialNr
        {
            get { return _sensorSerialNr; }
            set { SetFilterInput(ref _sensorSerialNr, value, nameof(SensorSerialNr)); }
        }

        /// <summary>
        /// Matrix location postfixes the measurements must have; null for all.
        /// </summary>
        public IList<string> MatrixPostfix
        {
            get { return _matrixPostfix; }
            set { SetFilterInput(ref _matrixPostfix, value, nameof(MatrixPostfix)); }
        }

        /// <summary>
        /// Tester serial number the measurements must come from, when the settings filter on the
        /// tester; null otherwise.
        /// </summary>
        public string TesterFilter => (_spcdataprovidersettings?.FilterOnTester ?? false) ? Tester?.SerialNumber : null;

        private void SetFilterInput<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
            if (_skipGenerateFilter == 0)
            {
                string previous = FilterString;
                GenerateFilter();
                if (previous != null && FilterString != previous)
                {
                    LoadMeasurementsFromFilter();
                }
            }
        }

        /// <summary>
        /// Runs the action without building the filter or loading after each input it sets, so
        /// that setting method, form and sensor does not start several queries. Calls may be
        /// nested.
        /// </summary>
        public void WrapAroundSkipGenerateFilter(Action action)
        {
            _skipGenerateFilter++;
            try
            {
                action();
            }
            finally
            {
                _skipGenerateFilter--;
            }
        }

        /// <summary>
        /// Builds FilterString from the filter inputs.
        /// </summary>
        public abstract void GenerateFilter();

        /// <summary>
        /// Loads the measurements and samples that the filter selects.
        /// </summary>
        public abstract void LoadMeasurementsFromFilter();

        /// <summary>
        /// The method of the screen changed; the measurements follow.
        /// </summary>
        public abstract void UpdateMethod();

        #endregion

        #region Repeats

        public int NrOfRepeats
        {
            get { return _nrOfRepeats; }
            set
            {
                if (_nrOfRepeats != value)
                {
                    _nrOfRepeats = value;
                    OnPropertyChanged(nameof(NrOfRepeats));
                }
            }
        }

        public int NrOfPreLifts
        {
            get { return _nrOfPreLifts; }
            set
            {
                if (_nrOfPreLifts != value)
                {
                    _nrOfPreLifts = value;
                    OnPropertyChanged(nameof(NrOfPreLifts));
                }
            }
        }

        public int TestNr { get; set; }

        public bool EnableTakePictureAfterMeasurement
        {
            get { return _enableTakePictureAfterMeasurement; }
            set
            {
                if (_enableTakePictureAfterMeasurement != value)
                {
                    _enableTakePictureAfterMeasurement = value;
                    OnPropertyChanged(nameof(EnableTakePictureAfterMeasurement));
                }
            }
        }

        public bool EnableStopMultipleMeasurementsAfterExternalTrigger
        {
            get { return _enableStopMultipleMeasurementsAfterExternalTrigger; }
            set
            {
                if (_enableStopMultipleMeasurementsAfterExternalTrigger != value)
                {
                    _enableStopMultipleMeasurementsAfterExternalTrigger = value;
                    OnPropertyChanged(nameof(EnableStopMultipleMeasurementsAfterExternalTrigger));
                }
            }
        }

        #endregion

        #region Measurements, samples and selection

        public DispatchedObservableCollection<ISPCMeasurement> AvailableMeasurements { get; } = new DispatchedObservableCollection<ISPCMeasurement>();
        public DispatchedObservableCollection<ISPCSample> AvailableSamples { get; } = new DispatchedObservableCollection<ISPCSample>();
        public ICollectionView ViewAvailableMeasurements { get; }
        public ICollectionView ViewAvailableSamples { get; }
        public DispatchedObservableCollection<ISPCMeasurement> SelectedSPCMeasurements { get; } = new DispatchedObservableCollection<ISPCMeasurement>();
        public DispatchedObservableCollection<ISPCSample> SelectedSPCSamples { get; } = new DispatchedObservableCollection<ISPCSample>();

        /// <summary>
        /// The picture files of the selected measurement, and those of them selected in the view.
        /// </summary>
        public DispatchedObservableCollection<string> SelectedSPCMeasurementImageFiles { get; } = new DispatchedObservableCollection<string>();
        public DispatchedObservableCollection<string> SelectedViewMeasurementImageFiles { get; } = new DispatchedObservableCollection<string>();

        /// <summary>
        /// The columns of the measurement and sample grids, set for the method and form shown.
        /// </summary>
        public ExtendedObservableCollection<XceedColumnData> ColumnMeasurementDataCollection { get; } = new ExtendedObservableCollection<XceedColumnData>();
        public ExtendedObservableCollection<XceedColumnData> ColumnSampleDataCollection { get; } = new ExtendedObservableCollection<XceedColumnData>();

        public ISPCMeasurement SelectedSPCMeasurement
        {
            get { return _selectedSPCMeasurement; }
            set
            {
                if (_selectedSPCMeasurement != value)
                {
                    _selectedSPCMeasurement = value;
                    OnPropertyChanged(nameof(SelectedSPCMeasurement));
                    LoadImageFiles(_selectedSPCMeasurement);
                }
            }
        }

        public ISPCSample SelectedSPCSample
        {
            get { return _selectedSPCSample; }
            set
            {
                if (_selectedSPCSample != value)
                {
                    _selectedSPCSample = value;
                    OnPropertyChanged(nameof(SelectedSPCSample));
                }
            }
        }

        public List<ISPCResultcode> ResultCodes
        {
            get { return _resultCodes; }
            protected set
            {
                _resultCodes = value;
                OnPropertyChanged(nameof(ResultCodes));
            }
        }

        /// <summary>
        /// Takes the measurement off the screen: from the list, the current selection and the
        /// measurement graph.
        /// </summary>
        protected void RemoveMeasurement(ISPCMeasurement measurement)
        {
            if (measurement == null)
            {
                return;
            }
            AvailableMeasurements.Remove(measurement);
            if (SelectedSPCMeasurement == measurement)
            {
                SelectedSPCMeasurement = null;
            }
            VMMeasurementGraph.RemoveMeasurement(measurement.SampleNr, measurement.MeasurementNr);
        }

        public void ClearMeasurementSelection()
        {
            SelectedSPCMeasurements.Clear();
            SelectedSPCMeasurement = null;
        }

        /// <summary>
        /// Keeps only selected measurements that are still shown, and adds the current one when it
        /// is missing from the selection.
        /// </summary>
        public void VerifySelectedMeasurements()
        {
            List<ISPCMeasurement> gone = SelectedSPCMeasurements.Where(m => !AvailableMeasurements.Contains(m)).ToList();
            if (gone.Count > 0)
            {
                SelectedSPCMeasurements.RemoveRange(gone);
            }
            if (SelectedSPCMeasurement != null && AvailableMeasurements.Contains(SelectedSPCMeasurement) && !SelectedSPCMeasurements.Contains(SelectedSPCMeasurement))
            {
                SelectedSPCMeasurements.Add(SelectedSPCMeasurement);
            }
        }

        /// <summary>
        /// File name (with the picture folder) for a picture of the measurement, with the extra
        /// information the machine parameters add; null when the measurement is not known.
        /// </summary>
        public string GetMeasurementFileNameWithAdditionalInfo(int sampleNr, int measurementNr)
        {
            ISPCMeasurement measurement = AvailableMeasurements.FirstOrDefault(m => m.SampleNr == sampleNr && m.MeasurementNr == measurementNr)
                                          ?? _spcdataproviderinterface?.GetSPCMeasurement(sampleNr, measurementNr);
            return measurement == null ? null : PictureService.GetMeasurementFileName(measurement, null);
        }

        /// <summary>
        /// After a picture was stored for the measurement: the picture list follows when it is the
        /// selected one.
        /// </summary>
        public void UpdatePicturesForSPCMeasurementAfterAdd(ISPCMeasurement measurement)
        {
            if (measurement != null && measurement == SelectedSPCMeasurement)
            {
                LoadImageFiles(measurement);
            }
        }

        private void LoadImageFiles(ISPCMeasurement measurement)
        {
            SelectedViewMeasurementImageFiles.Clear();
            SelectedSPCMeasurementImageFiles.Clear();
            string pictureDir = SPCModel.GetApplicationDirectories()?.PictureDir;
            if (measurement == null || string.IsNullOrEmpty(pictureDir) || !Directory.Exists(pictureDir))
            {
                return;
            }
            SelectedSPCMeasurementImageFiles.AddRange(Directory.GetFiles(pictureDir, measurement.MeasurementPicturePattern));
        }

        /// <summary>
        /// A new measurement of the screen, numbered and not yet saved, is shown in the measurement
        /// graph.
        /// </summary>
        public virtual async Task ProcessMeasurement(IMeasurement measurement)
        {
            if (measurement == null)
            {
                return;
            }
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                VMMeasurementGraph.SetMeasurementAxis(measurement);
                VMMeasurementGraph.ResetGraphCollection();
            }, $"{nameof(ViewModelBaseTestScreenFilterBuilder)}.{nameof(ProcessMeasurement)}");
            double correlation = (measurement.Method as IMethodRequiringBondTester)?.ForceCorrelation ?? 1.0;
            await VMMeasurementGraph.AddMeasurement(BaseMeasurement.SuggestFileNameMeasurement(measurement.SampleNr, measurement.SequenceNr), measurement, null, CancellationToken.None, correlation).ConfigureAwait(false);
        }

        /// <summary>
        /// Shows the measurements again from the database.
        /// </summary>
        public void RefreshMeasurements()
        {
            LoadMeasurementsFromFilter();
        }

        #endregion

        #region Statistics

        public MeasurementResultStatistics MeasurementResultStatistics
        {
            get { return _measurementResultStatistics; }
            private set
            {
                _measurementResultStatistics = value;
                OnPropertyChanged(nameof(MeasurementResultStatistics));
            }
        }

        /// <summary>
        /// Statistics of the shown measurements for the method of the screen, per group when the
        /// measurements are grouped.
        /// </summary>
        public void InitMeasurementResultStatistics()
        {
            if (_spcdataproviderinterface == null)
            {
                return;
            }
            var statistics = new MeasurementResultStatistics(_spcdataproviderinterface, _spcdataprovidersettings?.CurrentUser?.UserUnitSettings);
            IMethod method = VMSensorMethodForm?.CurrentMethodSetting ?? CurrentMethodSetting;
            if (method != null)
            {
                IEnumerable<ISPCMeasurementResult> results = AvailableMeasurements.Where(m => m.SPCMeasurementResults != null).SelectMany(m => m.SPCMeasurementResults).ToList();
                bool grouped = ViewAvailableMeasurements?.GroupDescriptions != null && ViewAvailableMeasurements.GroupDescriptions.Count > 0;
                statistics.InitResultStatistics(ResultCodes, results, _groupdataprovider, method, VMSensorMethodForm?.SelectedSensor?.GetSensorAssembly(), grouped, GrrMode);
            }
            MeasurementResultStatistics = statistics;
            VMMeasurementStatistics.SetMeasurementResultStatistics(statistics);
        }

        /// <summary>
        /// Calculates the statistics and shows the SPC warnings they raise.
        /// </summary>
        public void CalculateStatisticsAndVerifySPCWarnings()
        {
            if (MeasurementResultStatistics == null)
            {
                return;
            }
            MeasurementResultStatistics.CalculateStatistics();
            VMMeasurementStatistics.SetMeasurementResultStatistics(MeasurementResultStatistics);
            if (MeasurementResultStatistics.SPCWarningsFail || MeasurementResultStatistics.SPCWarningsWarning || MeasurementResultStatistics.SPCWarningsBlockOperator)
            {
                SPCWarningServices.ShowSPCWarnings(MeasurementResultStatistics);
            }
        }

        /// <summary>
        /// Run statistics count the passed and failed measurements of this session per method.
        /// </summary>
        public void InitialiseRunStatistics()
        {
            VMRunStatistics.Initialise(VMSensorMethodForm?.AvailableMethodsFiltered?.ToList());
        }

        public void InitialiseRunStatisticsIfFirstTime()
        {
            VMRunStatistics.InitialiseIfFirstTime(VMSensorMethodForm?.AvailableMethodsFiltered?.ToList());
        }

        public void ResetRunStatistics()
        {
            VMRunStatistics.ResetRunStatistics();
        }

        public void AddMeasurementsToRunStatistics(IList<ISPCMeasurement> spcMeasurements)
        {
            if (spcMeasurements != null)
            {
                VMRunStatistics.AddMeasurements(spcMeasurements);
            }
        }

        #endregion

        #region Loading and tester events

        /// <summary>
        /// The screen's view was loaded.
        /// </summary>
        protected virtual void LoadTestScreen(object viewTestScreen)
        {
            MUAttached = Tester?.MeasurementUnit != null;
            OnPropertyChanged(nameof(MUAttached));
        }

        /// <summary>
        /// The screen's view was unloaded: the "all samples" and repeat settings are stored for
        /// the method and form.
        /// </summary>
        protected virtual void UnloadTestScreen()
        {
            VMSensorMethodForm?.StoreAllSamplesAndNrRepeats();
        }

        protected virtual void MeasurementUnit_Changed(object sender, MuChangedEventArgs e)
        {
            MUAttached = e?.attached ?? false;
            OnPropertyChanged(nameof(MUAttached));
        }

        protected virtual void Tester_ActiveSensorAssemblyChanged(object sender, ActiveSensorAssemblyChangedEventArgs e)
        {
            TaskServices.PerformInvokeDispatcherAction(UpdateMethod, $"{nameof(ViewModelBaseTestScreenFilterBuilder)}.{nameof(Tester_ActiveSensorAssemblyChanged)}");
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_baseDisposed)
            {
                return;
            }
            if (disposing && Tester != null)
            {
                Tester.MuChanged -= MeasurementUnit_Changed;
                Tester.ActiveSensorAssemblyChanged -= Tester_ActiveSensorAssemblyChanged;
            }
            _baseDisposed = true;
        }

        #endregion
    }
}
