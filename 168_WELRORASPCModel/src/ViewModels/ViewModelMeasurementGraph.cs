/*
 * Keeps a collection of force-graph data items, one for each sample and sequence number pair, and
 * tracks one cached measurement: its file name, its IMeasurement and its ISPCMeasurement. The
 * graph-settings and Calculate commands work on that cached measurement. Measurements come in
 * through the AddMeasurement overloads. Each path ends in PerformAddMeasurement, which sets axis
 * units and range, builds the graph data on the dispatcher, selects it and caches it.
 * RemoveMeasurement and ResetGraphCollection queue their changes to the collection on the
 * dispatcher. The distance-axis choice picks which linear axes a new graph uses, and a change of
 * choice is passed to the optional updater; Calculate also needs that updater to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    public sealed class ViewModelMeasurementGraph : ViewModelBaseGraph, IMeasurementGraphViewModel
    {
        #region Show in new Window mechanism

        /// <summary>
        /// The SPC record of the cached measurement. Calculate writes results into it, and a
        /// reprocess in EditGraphSettings reuses its CorrelationFactor, so it must be non-null for
        /// those paths.
        /// </summary>
        private ISPCMeasurement _cachedSPCMeasurement = null;
        /// <summary>
        /// Set while an F/T or F/D dialog is open and cleared when ShowDialog returns. Both view
        /// commands share it, so only one popup from this view model is open at a time.
        /// </summary>
        private bool _shownInWindow = false;

        #endregion

        #region Commands initialization

        /// <summary>
        /// Compared with the incoming file name in IsMeasurementCached, so a repeated add of the
        /// same file reuses the cached objects instead of reading the file again.
        /// </summary>
        private string _cachedMeasurementFilename = null;
        /// <summary>
        /// When true, only the F/T view command is created. The other three commands stay null, and
        /// the calculate/graph-area buttons are collapsed and disabled.
        /// </summary>
        private readonly bool _limitcommands;

        private IMeasurement _cachedIMeasurement = null;

        /// <summary>
        /// Both providers are fetched by field initializers, so they exist before the constructor
        /// body and InitCommands run.
        /// </summary>
        private readonly ISPCDataProviderInterface _spcdataproviderinterface = SPCModel.GetSPCDataProviderInterface();
        private readonly IApplicationDirectories _applicationdirectories = SPCModel.GetApplicationDirectories();

        /// <summary>
        /// Null until SetUpdaterForMeasurementStatistics is called. The axis-change path tolerates
        /// null, but Calculate reads CurrentMethodSetting from it directly.
        /// </summary>
        private IUpdateTestScreenOrStatistics _updater = null;

        /// <summary>
        /// Holds at most one entry per SampleNr/MeasurementNr pair, because PerformAddMeasurement
        /// checks for an existing pair first. Adds, removals and clears all happen inside
        /// dispatcher actions.
        /// </summary>
        public ExtendedObservableCollection<IMeasurementCollectionGraphData> GraphDataCollection { get; } = new ExtendedObservableCollection<IMeasurementCollectionGraphData>();

        private List<DistanceAxisChoice> _distanceAxisChoices = null;

        /// <summary>
        /// Holds an AxisNr from DistanceAxisChoices. Choice 0 is the total choice, whose axis list
        /// comes from the last added measurement.
        /// </summary>
        private int? _selectedDistanceAxis = 0;
        public int? SelectedDistanceAxis
        {
            get { return _selectedDistanceAxis; }
            set {
                    // The updater is told only on a real change and after the property
                    // notification. Setting the same value, as SetAxisDistancesChoices does during
                    // construction, triggers nothing.
                    if (_selectedDistanceAxis != value)
                    {
                        _selectedDistanceAxis = value;
                        this.OnPropertyChanged(nameof(SelectedDistanceAxis));

                        //When selected distance axis has changed
                        _updater?.UpdateMeasurementGraphAfterAxisChange();
                    }
                }
        }

        public List<DistanceAxisChoice> DistanceAxisChoices
        {
            get { return _distanceAxisChoices; }
            set
            {
                // Notifies on every assignment, with no equality check.
                _distanceAxisChoices = value;
                this.OnPropertyChanged(nameof(DistanceAxisChoices));
            }
        }

        /// <summary>
        /// Fixed in the constructor, from the authorisations or Collapsed when commands are
        /// limited. CalculateButtonVisible further down instead reads the authorisation on each
        /// get.
        /// </summary>
        public Visibility ShowCalculateAndGraphAreaButtons { get; private set; }
        public bool EnableCalculateAndGraphAreaButtons { get; private set; }

        public ICommand ViewFTChartInWindowCommand { get; private set; }
        public ICommand ViewFDChartInWindowCommand { get; private set; }
        public ICommand EditGraphSettingsCommand { get; private set; }
        public ICommand CalculateCommand { get; private set; }

        /// <summary>
        /// Both areas are loaded from the same MeasurementGraphSettings in UpdateGraphArea and
        /// differ only in the flag passed here.
        /// </summary>
        public IMeasurementAreaOfInterest XArea { get; } = new ViewModelGraphArea(true);
        public IMeasurementAreaOfInterest YArea { get; } = new ViewModelGraphArea(false);

        #endregion

        #region Constructors

        public ViewModelMeasurementGraph(bool limitcommands = false)
            : base()
        {
            _limitcommands = limitcommands;
            if (_limitcommands)
            {
                ShowCalculateAndGraphAreaButtons = System.Windows.Visibility.Collapsed;
                EnableCalculateAndGraphAreaButtons = false;
            }
            else
            {
                ShowCalculateAndGraphAreaButtons = TestScreenAuthorisations.Instance.CalculateAndGraphArea.UAVisibility;
                EnableCalculateAndGraphAreaButtons = TestScreenAuthorisations.Instance.CalculateAndGraphArea.UAEnabled;
            }
            // InitCommands reads _limitcommands, so the flag must be assigned first. SetUnits and
            // SetAxisDistancesChoices only fill bindable properties and could run in either order.
            InitCommands();
            SetUnits();
            SetAxisDistancesChoices();
        }

        #endregion

        #region Methods

        public override void InitCommands()
        {
            base.InitCommands();
            string surl = "ViewModelMeasurementGraph";
            // ViewFTChartInWindow is called here to produce the lambda the command runs. The
            // string gives each command a name made of class and method.
            this.ViewFTChartInWindowCommand = new DelegateCommand(ViewFTChartInWindow(), surl + ".ViewFTChartInWindow");

            if (_limitcommands == false)
            {
                // Created only without command limits; otherwise this command and the two below
                // remain null for bound controls.
                this.ViewFDChartInWindowCommand = new DelegateCommand(ViewFDChartInWindow(), surl + ".ViewFDChartInWindow");
                this.EditGraphSettingsCommand = new AsyncRelayCommand(EditGraphSettings, surl + ".EditGraphSettings");
                this.CalculateCommand = new RelayCommand(Calculate, surl + ".Calculate");
            }
        }

        #endregion

        /// <summary>
        /// Raised and cleared by WrapAroundBusy around each add. It is a single flag, not a count
        /// of running adds.
        /// </summary>
        public bool Busy
        {
            get 
            { 
                return _busy; 
            }
            set
            {
                if (_busy != value)
                {
                    _busy = value;
                    this.OnPropertyChanged(nameof(Busy));
                }
            }
        }

        public List<LinearAxis> DistancesAxis { get; set; }

        #region autoscale properties

        private string _measurementFileName;
        /// <summary>
        /// Both title bars are built from this name, so their change notifications are raised here
        /// too.
        /// </summary>
        public string MeasurementFileName
        {
            get
            {
                return _measurementFileName;
            }
            private set
            {
                if (_measurementFileName != value)
                {
                    _measurementFileName = value;
                    this.OnPropertyChanged(nameof(MeasurementFileName));
                    this.OnPropertyChanged(nameof(FTGraphTitleBar));
                    this.OnPropertyChanged(nameof(FDGraphTitleBar));
                }
            }
        }

        private string _primaryAxisDistHeader;
        public string PrimaryAxisDistHeader
        {
            get
            {
                return _primaryAxisDistHeader;
            }
            private set
            {
                if (_primaryAxisDistHeader != value)
                {
                    _primaryAxisDistHeader = value;
                    this.OnPropertyChanged(nameof(PrimaryAxisDistHeader));
                }
            }
        }

        private string _primaryAxisTimeHeader;
        public string PrimaryAxisTimeHeader
        {
            get
            {
                return _primaryAxisTimeHeader;
            }
            private set
            {
                if (_primaryAxisTimeHeader != value)
                {
                    _primaryAxisTimeHeader = value;
                    this.OnPropertyChanged(nameof(PrimaryAxisTimeHeader));
                }
            }
        }

        private string _secondAxisHeader;
        public string SecondAxisHeader
        {
            get
            {
                return _secondAxisHeader;
            }
            private set
            {
                if (_secondAxisHeader != value)
                {
                    _secondAxisHeader = value;
                    this.OnPropertyChanged(nameof(SecondAxisHeader));
                }
            }
        }

        private string _primaryAxisDistFormat;
        public string PrimaryAxisDistFormat
        {
            get
            {
                return _primaryAxisDistFormat;
            }
            private set
            {
                if (_primaryAxisDistFormat != value)
                {
                    _primaryAxisDistFormat = value;
                    this.OnPropertyChanged(nameof(PrimaryAxisDistFormat));
                }
            }
        }

        private string _primaryAxisTimeFormat;
        public string PrimaryAxisTimeFormat
        {
            get
            {
                return _primaryAxisTimeFormat;
            }
            private set
            {
                if (_primaryAxisTimeFormat != value)
                {
                    _primaryAxisTimeFormat = value;
                    // Uses a literal instead of nameof, so the literal must be kept equal to the
                    // property name if it is renamed.
                    this.OnPropertyChanged("PrimaryAxisTimeFormat");
                }
            }
        }

        private string _secondAxisFormat;
        public string SecondAxisFormat
        {
            get
            {
                return _secondAxisFormat;
            }
            private set
            {
                if (_secondAxisFormat != value)
                {
                    _secondAxisFormat = value;
                    this.OnPropertyChanged(nameof(SecondAxisFormat));
                }
            }
        }

        /// <summary>
        /// Starts true. While false, Minimum and Maximum carry fixed force limits already scaled to
        /// the display unit.
        /// </summary>
        private bool _autoRange = true;
        public bool AutoRange
        {
            get
            {
                return _autoRange;
            }
            private set
            {
                if (_autoRange != value)
                {
                    _autoRange = value;
                    this.OnPropertyChanged(nameof(AutoRange));
                }
            }
        }

        private double? _minimum;
        /// <summary>
        /// Null means no fixed lower bound. It is set from GraphMinimum × UnitForcePreset.Factor,
        /// so 2.5 with a factor of 1000 gives 2500, and an infinite GraphMinimum yields null.
        /// </summary>
        public double? Minimum
        {
            get
            {
                return _minimum;
            }
            private set
            {
                if (_minimum != value)
                {
                    _minimum = value;
                    this.OnPropertyChanged(nameof(Minimum));
                }
            }
        }

        private double? _maximum;
        public double? Maximum
        {
            get
            {
                return _maximum;
            }
            private set
            {
                if (_maximum != value)
                {
                    _maximum = value;
                    this.OnPropertyChanged(nameof(Maximum));
                }
            }
        }
        #endregion

        /// <summary>
        /// Unlike ShowCalculateAndGraphAreaButtons, this reads the authorisation on every get and
        /// ignores the limit-commands flag.
        /// </summary>
        public Visibility CalculateButtonVisible
        {
            get { return TestScreenAuthorisations.Instance.CalculateAndGraphArea.UAVisibility; }
        }
        public bool CalculateButtonEnabled
        {
            get { return TestScreenAuthorisations.Instance.CalculateAndGraphArea.UAEnabled; }
        }

        public string LengthUnitInBrackets
        {
            get { return UnitLengthPreset.UnitInBrackets; }
        }
        public string TimeUnitInBrackets
        {
            get { return UnitTimePreset.UnitInBrackets; }
        }
        public string ForceUnitInBrackets
        {
            get { return UnitForcePreset.UnitInBrackets; }
        }

        public string FTGraphTitleBar
        {
            // When no graph is selected, MeasurementFileName is null and the title reads F/T graph
            // for ''.
            get { return $"F/T graph for '{MeasurementFileName}'"; }
        }
        public string FDGraphTitleBar
        {
            get { return $"F/D graph for '{MeasurementFileName}'"; }
        }

        /// <summary>
        /// Runs in the constructor and again at the start of every add, so a changed unit preset
        /// shows up at the next add. The setters notify only when a header or format text actually
        /// differs.
        /// </summary>
        public void SetUnits()
        {
            this.PrimaryAxisTimeHeader = $"Time {UnitTimePreset.UnitInBrackets}";
            this.PrimaryAxisTimeFormat = UnitTimePreset.GetLabelFormat();
            this.PrimaryAxisDistHeader = $"Distance {UnitLengthPreset.UnitInBrackets}";
            this.PrimaryAxisDistFormat = UnitLengthPreset.GetLabelFormat();
            this.SecondAxisHeader = $"Force {UnitForcePreset.UnitInBrackets}";
            this.SecondAxisFormat = UnitForcePreset.GetLabelFormat();
        }

        /// <summary>
        /// Builds four choices with AxisNr 0 to 3. The total choice starts with an empty axis list
        /// until SetMeasurementAxis fills it, and the selection is reset to 0, which notifies the
        /// updater only if another axis was selected.
        /// </summary>
        public void SetAxisDistancesChoices()
        {
            DistanceAxisChoices = new List<DistanceAxisChoice>(4)
            {
                new DistanceAxisChoice{AxisNr = 0, AxisChoice = Resources.ViewModelMeasurementGraph_AxisChoiceTotal, RequiredAxis = new List<LinearAxis>()},
                new DistanceAxisChoice{AxisNr = 1, AxisChoice = Resources.ViewModelMeasurementGraph_AxisChoiceX, RequiredAxis = new List<LinearAxis>{LinearAxis.X}},
                new DistanceAxisChoice{AxisNr = 2, AxisChoice = Resources.ViewModelMeasurementGraph_AxisChoiceY, RequiredAxis = new List<LinearAxis>{LinearAxis.Y}},
                new DistanceAxisChoice{AxisNr = 3, AxisChoice = Resources.ViewModelMeasurementGraph_AxisChoiceZ, RequiredAxis = new List<LinearAxis>{LinearAxis.Z}},
            };
            SelectedDistanceAxis = 0;
        }

        /// <summary>
        /// Replaces the axis list of the total choice in place with the measurement's own Axes, so
        /// total covers whatever axes that measurement recorded. No change notification is raised
        /// for this, and measurement must not be null.
        /// </summary>
        public void SetMeasurementAxis(IMeasurement measurement)
        {
            DistanceAxisChoice dac = DistanceAxisChoices.Find(d => d.AxisNr == 0);
            if (dac != null)
            {
                dac.RequiredAxis = measurement.Axes;
            }
        }

        public void SetUpdaterForMeasurementStatistics(IUpdateTestScreenOrStatistics updater)
        {
            _updater = updater;
        }

        #region Calculation and dialogs for settings (via app controller or directly executed)

        /// <summary>
        /// Takes the settings text and threshold before the dialog and compares them after it. The
        /// flag below turns true whenever a settings element existed, so the string comparison
        /// decides whether anything changed. A changed threshold removes the graph and rebuilds it
        /// from the measurement; other changes only reload range and graph areas.
        /// </summary>
        private void EditGraphSettings()
        {
            if (_cachedIMeasurement != null)
            {
                var method = _cachedIMeasurement.Method;
                if (method != null)
                {
                    string settingsstartstring = method.MeasurementGraphSettings?.ToString();
                    double? startThreshold = method.MeasurementGraphSettings?.GraphThreshold;
                    bool editedsettings = false;
                    // The flag is read right after this call, so the code relies on the dialog
                    // action having finished when the call returns.
                    TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            UIElement uiElement = method.MeasurementGraphSettings?.GetUIElementMeasurementGraphSettings();
                            if (uiElement != null)
                            {
                                UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement(Resources.ViewModelMeasurementGraph_GraphSettings, uiElement);
                                editedsettings = true;
                            }
                        }, nameof(ViewModelMeasurementGraph) + ".EditGraphSettings, Edit graph settings window");

                    if (editedsettings)
                    {
                        string settingsendstring = method.MeasurementGraphSettings?.ToString();
                        if (settingsstartstring != settingsendstring)
                        {
                            //Forces save in results folder after opening graph settings window in case settings are saved after OK, which count as change
                            _spcdataproviderinterface.MeasurementSaveDetails(_cachedIMeasurement, _applicationdirectories.ResultsDir, _cachedIMeasurement.SampleNr, _cachedIMeasurement.SequenceNr);
                            // Falls back to automatic range when the method has no graph settings.
                            this.AutoRange = method.MeasurementGraphSettings == null || method.MeasurementGraphSettings.AutoRange;
                            // Reads the AutoRange value assigned on the line above, so these two
                            // lines must stay after it. Infinite limits become null, meaning no
                            // fixed bound.
                            this.Minimum = method.MeasurementGraphSettings != null && AutoRange == false && !Double.IsInfinity(method.MeasurementGraphSettings.GraphMinimum) ? method.MeasurementGraphSettings.GraphMinimum * UnitForcePreset.Factor : (double?)null;
                            this.Maximum = method.MeasurementGraphSettings != null && AutoRange == false && !Double.IsInfinity(method.MeasurementGraphSettings.GraphMaximum) ? method.MeasurementGraphSettings.GraphMaximum * UnitForcePreset.Factor : (double?)null;
                            if (startThreshold != method.MeasurementGraphSettings?.GraphThreshold)
                            {//Requires reprocessing of measurement!
                                // The name is kept before removal because the removal selects
                                // another graph, which changes MeasurementFileName.
                                string oldfilename = this.MeasurementFileName;
                                RemoveMeasurement(_cachedIMeasurement.SampleNr, _cachedIMeasurement.SequenceNr);
                                PerformAddMeasurement(oldfilename, _cachedIMeasurement, _cachedSPCMeasurement, CancellationToken.None, _cachedSPCMeasurement.CorrelationFactor);
                            }
                            else
                            {
                                // Threshold unchanged, so the existing graph data stays and only
                                // the X and Y areas are reloaded from the settings.
                                UpdateGraphArea(_cachedIMeasurement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless both cached objects exist. When the measurement's method and the
        /// updater's current method both support custom parameters, the custom settings are copied
        /// over first. It then recalculates and evaluates with the machine evaluator, saves the
        /// details file, copies result values into the SPC record, saves the SPC data and asks the
        /// updater to refresh.
        /// </summary>
        private void Calculate()
        {
            if ((_cachedIMeasurement != null) && (_cachedSPCMeasurement != null))
            {
                IMethodWithCustomMeasurementParameters method = _cachedIMeasurement.Method as IMethodWithCustomMeasurementParameters;
                if (method != null)
                {
                    IMethodWithCustomMeasurementParameters methodwithsettings = _updater.CurrentMethodSetting as IMethodWithCustomMeasurementParameters;
                    if (methodwithsettings != null)
                    {
                        method.MeasureCustom = methodwithsettings.MeasureCustom;
                        method.CustomUnit = methodwithsettings.CustomUnit;
                        method.CustomDecimals = methodwithsettings.CustomDecimals;
                        method.CustomDescription = methodwithsettings.CustomDescription;
                        method.CustomFormula = methodwithsettings.CustomFormula;
                        method.CustomUnit = methodwithsettings.CustomUnit;
                    }
                }
                _cachedIMeasurement.Calculate(true);
                _cachedIMeasurement.Evaluate(SPCModel.GetMachineParameters()?.Evaluator);
                _spcdataproviderinterface.MeasurementSaveDetails(_cachedIMeasurement, _applicationdirectories.ResultsDir, _cachedIMeasurement.SampleNr, _cachedIMeasurement.SequenceNr);
                foreach (ITestResult testresult in _cachedIMeasurement.TestResults)
                {
                    // Pairs each test result with the SPC result whose ResultNr equals the result
                    // type cast to byte, so a type value of 3 matches ResultNr 3. Results without
                    // an SPC counterpart are skipped.
                    var spcres = _cachedSPCMeasurement.SPCMeasurementResults.FirstOrDefault(r => r.ResultNr == (byte)testresult.TestResultType);
                    if (spcres != null)
                    {
                        spcres.Result = testresult.Value;
                    }
                }
                // Runs after all values are copied, so the SPC record is updated from the full set
                // of new results.
                _cachedSPCMeasurement.SetSPCResults();
                _spcdataproviderinterface.Save();
                _updater?.RefreshMeasurements();
            }
        }
        #endregion

        #region ShowInWindow implementation

        /// <summary>
        /// The command parameter is expected to be an element inside a window. If so, that window
        /// owns the modal dialog; otherwise, or when no window is found, the dialog is shown
        /// through the parent-tracking wrapper.
        /// </summary>
        private Action<object> ViewFTChartInWindow()
        {
            return (x) => 
            {
                if (!_shownInWindow)
                {
                    _shownInWindow = true;
                    Window w = _graphEngine.ViewFTGraph(this);
                    var depobj = x as DependencyObject;
                    if (depobj != null)
                    {
                        Window mainwindow = Window.GetWindow(depobj);
                        if (mainwindow != null)
                        {
                            w.Owner = mainwindow;
                            w.ShowDialog();
                        }
                        else
                        {
                            UtilsParentWindowTracking.WrapAroundShowDialogWindow(w);
                        }
                    }
                    else
                    {
                        UtilsParentWindowTracking.WrapAroundShowDialogWindow(w);
                    }
                    _shownInWindow = false;
                }
            };
        }

        /// <summary>
        /// Same flow as the F/T command, but asks the graph engine for the F/D window. It shares
        /// the same open-dialog flag.
        /// </summary>
        private Action<object> ViewFDChartInWindow()
        {
            return (x) =>
            {
                if (!_shownInWindow)
                {
                    _shownInWindow = true;
                    Window w = _graphEngine.ViewFDGraph(this);
                    var depobj = x as DependencyObject;
                    if (depobj != null)
                    {
                        Window mainwindow = Window.GetWindow(depobj);
                        if (mainwindow != null)
                        {
                            w.Owner = mainwindow;
                            w.ShowDialog();
                        }
                        else
                        {
                            UtilsParentWindowTracking.WrapAroundShowDialogWindow(w);
                        }
                    }
                    else
                    {
                        UtilsParentWindowTracking.WrapAroundShowDialogWindow(w);
                    }
                    _shownInWindow = false;
                }
            };
        }
        #endregion

        protected override string GetGraphName()
        {
            return Resources.Measurement_graph;
        }

        protected override UIElement GetViewForViewModel()
        {
            return null;
        }

        #region AddMeasurements

        private bool _busy;

        /// <summary>
        /// Busy is cleared in finally, so an exception inside the action still resets it before
        /// propagating.
        /// </summary>
        private void WrapAroundBusy(Action action)
        {
            Busy = true;
            try
            {
                action();
            }
            finally
            {
                Busy = false;
            }
        }

        /// <summary>
        /// Order of work: refresh units, settle range and limits, and take the sensor's deflection
        /// constant (0 without a sensor). Then, on the dispatcher, skip if the sample/sequence pair
        /// already has a graph, and otherwise build, add, select and cache it. Cancellation is
        /// checked between steps. A cancel before the add leaves collection and cache unchanged; a
        /// cancel right after the add leaves the item added but not selected or cached.
        /// </summary>
        private void PerformAddMeasurement(string measurementfilename, IMeasurement imeasurement, ISPCMeasurement spcmeasurement, CancellationToken cancelationtoken, double correlation)
        {
            SetUnits();
            ISensor sensor = imeasurement.SensorAssembly?.Sensor;
            // True when any link in the chain to the settings is null, or when the settings ask
            // for auto range.
            AutoRange = (imeasurement?.Method?.MeasurementGraphSettings?.AutoRange) == null ||
                        (imeasurement.Method.MeasurementGraphSettings.AutoRange);
            if (!AutoRange)
            {
                if ((imeasurement?.Method?.MeasurementGraphSettings == null))
                {
                    Minimum = null;
                    Maximum = null;
                }
                else
                {
                    Minimum = !Double.IsInfinity(imeasurement.Method.MeasurementGraphSettings.GraphMinimum) ? imeasurement.Method.MeasurementGraphSettings.GraphMinimum * UnitForcePreset.Factor : (double?)null;
                    Maximum = !Double.IsInfinity(imeasurement.Method.MeasurementGraphSettings.GraphMaximum) ? imeasurement.Method.MeasurementGraphSettings.GraphMaximum * UnitForcePreset.Factor : (double?)null;
                }
            }

            double deflection = sensor == null ? 0 : sensor.DeflectionConstant;
            if (cancelationtoken.IsCancellationRequested)
            {
                return;
            }
            TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    // A pair already on the graph is left as it is, and the cache is not switched
                    // to it.
                    if (GraphDataCollection.FirstOrDefault(g => g.SampleNr == imeasurement.SampleNr && g.MeasurementNr == imeasurement.SequenceNr) == null)
                    {
                        if (cancelationtoken.IsCancellationRequested)
                        {
                            return;
                        }
                        this.SetMeasurementAxis(imeasurement);
                        // Uses the axis list of the selected choice. If no choice matches the
                        // selection, null is passed as the axis list.
                        ViewModelGraphCollection msgraphcoll = new ViewModelGraphCollection(imeasurement, cancelationtoken, correlation, deflection, this.DistanceAxisChoices?.Find(a => a.AxisNr == this.SelectedDistanceAxis)?.RequiredAxis);
                        if (cancelationtoken.IsCancellationRequested)
                        {
                            return;
                        }
                        this.GraphDataCollection.Add(msgraphcoll);
                        if (cancelationtoken.IsCancellationRequested)
                        {
                            return;
                        }
                        // Selection takes the file name from the new graph data, and only then is
                        // this measurement made the cached one.
                        this.Select(msgraphcoll);
                        SetCachedMeasurement(measurementfilename, imeasurement, spcmeasurement);
                    }
                }, nameof(ViewModelMeasurementGraph) + $".{nameof(PerformAddMeasurement)}, select first");

        }

        /// <summary>
        /// Null measurement leaves both areas unchanged, which is what happens when the cache is
        /// reset.
        /// </summary>
        private void UpdateGraphArea(IMeasurement imeasurement)
        {
            if (imeasurement != null)
            {
                var method = imeasurement.Method;
                (this.XArea as ViewModelGraphArea).MeasurementGraphSettingsToViewGraphArea(method?.MeasurementGraphSettings);
                (this.YArea as ViewModelGraphArea).MeasurementGraphSettingsToViewGraphArea(method?.MeasurementGraphSettings);
            }
        }

        /// <summary>
        /// Also called with three nulls by ResetGraphCollection, so every member that reads the
        /// cache must tolerate null.
        /// </summary>
        public void SetCachedMeasurement(string measurementfilename, IMeasurement imeasurement, ISPCMeasurement spcmeasurement)
        {
            _cachedMeasurementFilename = measurementfilename;
            _cachedIMeasurement = imeasurement;
            _cachedSPCMeasurement = spcmeasurement;
            UpdateGraphArea(_cachedIMeasurement);
        }

        private bool IsMeasurementCached(string measurementfilename)
        {
            // Plain string equality: two nulls count as cached, and names that differ only in
            // letter case do not.
            return (_cachedMeasurementFilename == measurementfilename);
        }

        /// <summary>
        /// Uses the given measurement object directly, with no file read and no cache check. The
        /// work runs inside a timed task, and the duplicate-pair rule still applies.
        /// </summary>
        public Task AddMeasurement(string measurementfilename, IMeasurement imeasurement, ISPCMeasurement spcmeasurement, CancellationToken cancelationtoken, double correlation)
        {
            return TaskServices.RunStopWatchTask(Utils45.GetNameOfCallingFunction(nameof(AddMeasurement)), () =>
            {
                WrapAroundBusy(() => { PerformAddMeasurement(measurementfilename, imeasurement, spcmeasurement, cancelationtoken, correlation); });
            });
        }

        /// <summary>
        /// A file name different from the cached one is read from disk, and nothing is added if the
        /// read returns null. A matching name re-adds the cached objects, which also means the
        /// passed SPC measurement is ignored in favour of the cached one.
        /// </summary>
        public void AddMeasurementNoTask(string measurementfilename, ISPCMeasurement spcmeasurement, CancellationToken cancelationtoken, double correlation)
        {
            WrapAroundBusy(() => 
            {
                IMeasurement imeasurement;
                if (IsMeasurementCached(measurementfilename) == false)
                {
                    imeasurement = _spcdataproviderinterface.MeasurementReadDetailsFromFilePath(measurementfilename, false);
                    if (imeasurement != null)
                    {
                        PerformAddMeasurement(measurementfilename, imeasurement, spcmeasurement, cancelationtoken, correlation);
                    }
                }
                else if (_cachedMeasurementFilename == measurementfilename)
                {
                    PerformAddMeasurement(_cachedMeasurementFilename, _cachedIMeasurement, _cachedSPCMeasurement, cancelationtoken, correlation);
                }
            });
        }

        /// <summary>
        /// Runs the cache-aware add on a timed task.
        /// </summary>
        public Task AddMeasurement(string measurementfilename, ISPCMeasurement spcmeasurement, CancellationToken cancelationtoken, double correlation)
        {
            return TaskServices.RunStopWatchTask(Utils45.GetNameOfCallingFunction(nameof(AddMeasurement)), () =>
            {
                AddMeasurementNoTask(measurementfilename, spcmeasurement, cancelationtoken, correlation);
            });
        }
        #endregion

        #region RemoveMeasurements

        /// <summary>
        /// The lookup runs on the calling thread, while the removal is queued on the dispatcher.
        /// Afterwards the last remaining graph is selected, or the file name becomes null when none
        /// is left. The cached measurement is not cleared here.
        /// </summary>
        public void RemoveMeasurement(int samplenr, int measurementnr)
        {
            var foundgraphcollection = this.GraphDataCollection.FirstOrDefault(g => g.SampleNr == samplenr && g.MeasurementNr == measurementnr);
            if (foundgraphcollection != null)
            {
                TaskServices.PerformQueueInvokeDispatcherAction(() => 
                {
                    this.GraphDataCollection.Remove(foundgraphcollection);
                    this.Select(this.GraphDataCollection.LastOrDefault());
                }, $"{nameof(ViewModelMeasurementGraph)}.{nameof(RemoveMeasurement)}, sample nr {samplenr}, seq.nr {measurementnr}");
            }
        }

        /// <summary>
        /// Queued on the dispatcher. Clearing the cache makes the next add of any non-null file
        /// name read the file again.
        /// </summary>
        public void ResetGraphCollection()
        {
            TaskServices.PerformQueueInvokeDispatcherAction(() => 
            {
                this.GraphDataCollection.Clear();
                this.SetCachedMeasurement(null, null, null);
            }, $"{nameof(ViewModelMeasurementGraph)}.{nameof(ResetGraphCollection)}");
        }

        /// <summary>
        /// A null argument clears MeasurementFileName, and with it both title bars.
        /// </summary>
        private void Select(IMeasurementCollectionGraphData graphcoll)
        {
            MeasurementFileName = graphcoll?.MeasurementFileName;
        }

        #endregion
    }
}
