/*
 * Draws one stored measurement as a force chart, plotted against either time or travelled
 * distance, using Syncfusion chart axes and strip lines. A constructor stores the measurement, the
 * display options and the details read through the tester repository, then calls CreateGraph.
 * CreateGraph sets up the axis panels and works out a step for thinning the samples.
 * GenerateForceGraph turns those samples into chart points, which are bound to the chart as its
 * data source. ShowAreas adds the points that markers need to that same list and draws coloured
 * strip lines for results, events and the method's limit area. Changing the distance combo rebinds
 * the X column and redraws the strips, and buttons save, print or edit the chart image as a
 * report.
 */
using Syncfusion.Windows.Chart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using WELRORA.SharedClasses;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MoveApi;


namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlHysteresisGraph.xaml
    /// </summary>
    public partial class UserControlHysteresisGraph : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly MachineParameters machineParameters;
        private readonly ITesterRepository repository;
        /// <summary>
        /// Database row of the shown measurement; its sample and measurement numbers pick the
        /// stored results and the suggested file name.
        /// </summary>
        private readonly MEAS_Measurements _meas;
        private readonly List<MEAS_Measurements> _measurements;
        /// <summary>
        /// Measurement details read from the results directory in each constructor; when this is
        /// null, CreateGraph only sets the panel visibility and returns.
        /// </summary>
        private readonly IMeasurement _imeas;
        private IMethod _curmethodsetting;
        /// <summary>
        /// Selects thinning to about 2800 rather than 200 points, 20 rather than 10 axis intervals,
        /// and a fixed marker width of 4.
        /// </summary>
        private bool _fullresolution;
        /// <summary>
        /// Only used as the Y range when full resolution is on and Start differs from End; the
        /// constructor without a range leaves it at its default.
        /// </summary>
        private DoubleRange _range;
        public bool MultiGraph
        {
            get { return _multiGraph; }
            set { if (_multiGraph != value) { _multiGraph = value; OnPropertyChanged(); } }
        }
        public bool ShowLegenda { get { return false; } }
        /// <summary>
        /// Static, so one legend list is shared by every instance; only the first CreateGraph call
        /// builds it.
        /// </summary>
        private static List<LegendaItem> _legendaItems;
        public List<LegendaItem> LegendaItems
        {
            get { return _legendaItems; }
            set { if (_legendaItems != value) { _legendaItems = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Axes that Position.Distance uses to measure travel. Peel methods get Z plus whichever of
        /// X and Y the measurement reports; other methods use the measurement's own axes.
        /// </summary>
        private List<LinearAxis> _linAxis;
        private string _filename;
        private readonly MeasurementGraphOutput _graphoutput;
        /// <summary>
        /// Scales each sample's dFdt into the dADCdT chart column.
        /// </summary>
        private const double dfdttographfactor = 1000.0;
        /// <summary>
        /// Step through the raw samples; it stays 1 when there are at most 200 samples.
        /// </summary>
        private int skip_counter = 1;
        public const int MaxNrofMeasSamplesforTestScreenGraph = 200;
        public const int MaxNrofMeasSamplesforFullScreenGraph = 2800;
        private readonly double distunitfactor = UnitLengthPreset.Factor;
        /// <summary>
        /// Negated in CreateGraph when the method does not test in the positive direction, which
        /// flips plotted forces and the sign of the deflection correction.
        /// </summary>
        private double forceunitfactor = UnitForcePreset.Factor;
        /// <summary>
        /// Position of sample 0. Every distance is measured from it, so it must be set before any
        /// CreateForceData call.
        /// </summary>
        private Position startposition;
        /// <summary>
        /// Sensor deflection constant, multiplied by raw force and subtracted from each distance;
        /// zero when no sensor is known.
        /// </summary>
        private double deflectionfactor;
        /// <summary>
        /// Force axis bounds. They start from the sensor range, widen to the actual sample forces
        /// and are then raised to at least the threshold.
        /// </summary>
        private double maxval;
        private double minval;
        private readonly bool _timegraph;
        private readonly CalculateForceToUserPreference calcforceconverter = new CalculateForceToUserPreference();
        private readonly CalculateLengthToUserPreference calclengthconverter = new CalculateLengthToUserPreference();
        private readonly CalculateTimeToUserPreference calctimeconverter = new CalculateTimeToUserPreference();
        private bool _multiGraph;

        #region xaxisDataTypes

        /// <summary>
        /// X distance column in use. Peel methods change it in CreateGraph, and GetColumnFromType
        /// reads it; a PropertyChanged event is raised only when the value really changes.
        /// </summary>
        private ENDistanceTypes _selDistanceType;
        public ENDistanceTypes SelDistanceType
        {
            get => _selDistanceType;
            set
            {
                if (_selDistanceType != value)
                {
                    _selDistanceType = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion


        /// <summary>
        /// Chart points bound as the data source; ShowAreas inserts extra points into this same
        /// list after binding.
        /// </summary>
        private List<GraphForceData> graphforce_data = new List<GraphForceData>();

        /// <summary>
        /// Builds the XAML, adds the force unit to the Y header and takes machine settings and
        /// repository from the shared context. The edit button visibility is set on Loaded, with
        /// any exception passed to Utils.HandleException.
        /// </summary>
        public UserControlHysteresisGraph()
        {
            InitializeComponent();
            YSeries.Header += " " + UnitForcePreset.UnitInBrackets;

            machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            repository = Context.GetInstance().TesterRepository;
            textTimeUnit.Text = UnitTimePreset.UnitInBrackets;
            textDistanceUnit.Text = UnitLengthPreset.UnitInBrackets;
            Loaded += (s, e) =>
            {
                try
                {
                    ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(machineParameters.CurrentUser);
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc, false);
                }
            };
        }

        /// <summary>
        /// Every field CreateGraph reads is assigned before the call, because CreateGraph runs at
        /// once and also fills the chart.
        /// </summary>
        public UserControlHysteresisGraph
            (List<MEAS_Measurements> measurements, MEAS_Measurements meas, METH_Methods curmethod, TestResultType resulttype, MeasurementGraphOutput graphoutput, bool fullresolution, bool timegraph)
            : this()
        {
            _timegraph = timegraph;
            _graphoutput = graphoutput;
            _fullresolution = fullresolution;
            _meas = meas;
            _measurements = measurements;
            _imeas = repository.MeasurementReadDetails(machineParameters.ResultsDir, meas);
            CreateGraph();
        }

        /// <summary>
        /// Same as the other constructor, but also stores a Y range that full-resolution graphs use
        /// instead of the computed force range.
        /// </summary>
        public UserControlHysteresisGraph
          (List<MEAS_Measurements> measurements, MEAS_Measurements meas, METH_Methods curmethod, TestResultType resulttype, MeasurementGraphOutput graphoutput, DoubleRange range, bool fullresolution, bool timegraph)
          : this()
        {
            _timegraph = timegraph;
            _range = range;
            _graphoutput = graphoutput;
            _fullresolution = fullresolution;
            _meas = meas;
            _measurements = measurements;
            _imeas = repository.MeasurementReadDetails(machineParameters.ResultsDir, meas);
            CreateGraph();
        }

        /// <summary>
        /// Shows zoom reset, print and save; the edit button follows the current user's report
        /// editor permission.
        /// </summary>
        public void ShowDefaultButtons()
        {
            ButtonZoomReset.Visibility = Visibility.Visible;
            ButtonPrint.Visibility = Visibility.Visible;
            ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(machineParameters.CurrentUser);
            ButtonSave.Visibility = Visibility.Visible;
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged(
          [System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            // use null conditional operator
            PropertyChanged?.Invoke(this,
              new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Removes all strip lines and then re-adds xLimitArea, so the limit area survives a redraw
        /// while event lines and areas are dropped.
        /// </summary>
        private void ClearDisplayArea(ChartAxis axis)
        {
            ChartStripLine tbar = xLimitArea;

            axis.StripLines.Clear();
            axis.StripLines.Add(tbar);
        }

        /// <summary>
        /// Draws a strip centred on one point, e.g. start 5.0 and width 1 give Start 4.5. A width
        /// of zero or less draws nothing, and on time graphs the width is always replaced by 0.1.
        /// </summary>
        private void DisplayArea(Color color, GraphForceData fdat, double width, ChartAxis axis)
        {
            if (width > 0)
            {
                double start;
                if (_timegraph)
                {
                    start = fdat.Time;
                    width = 0.1;
                }
                else
                {
                    start = fdat.GetDistance(SelDistanceType);
                }

                // Start minus half the width centres the strip on the point's X value.
                var strip = new ChartStripLine
                {
                    IsSegmented = false,
                    StartFromAxis = false,
                    Start = start - 0.5 * width,
                    Height = width,
                    Width = width,
                    Interior = new SolidColorBrush(color)
                };
                axis.StripLines.Add(strip);
            }
        }

        /// <summary>
        /// Draws a strip from the first point's X value to the second's; for example, distances 2.0
        /// and 3.5 give Start 2.0 and Width 1.5.
        /// </summary>
        private void DisplayArea(Color color, GraphForceData sdat, GraphForceData edat, ChartAxis axis)
        {
            double start;
            double end;
            if (_timegraph)
            {
                start = sdat.Time;
                end = edat.Time;
            }
            else
            {
                start = sdat.GetDistance(SelDistanceType);
                end = edat.GetDistance(SelDistanceType);
            }

            ChartStripLine strip = new ChartStripLine()
            {
                IsSegmented = false,
                StartFromAxis = false,
                Start = start,
                Width = end - start,
                Interior = new SolidColorBrush(color)
            };
            axis.StripLines.Add(strip);
        }

        /// <summary>
        /// Returns double.MinValue, which lets every sample pass, unless the method is a bond
        /// tester method with graph settings and a set GraphThreshold.
        /// </summary>
        private double GetThreshold(IMeasurement meassetting)
        {
            double threshold = double.MinValue;

            IMethodRequiringBondTester bondmeth = meassetting.Method as IMethodRequiringBondTester;
            if (bondmeth != null)
            {
                MeasurementGraphSettings gs = bondmeth.MeasurementGraphSettings;
                if (gs != null)
                {
                    threshold = gs.GraphThreshold ?? threshold;
                }
            }

            return threshold;
        }

        /// <summary>
        /// Builds legend entries for seven area colours and two line colours; entries without Area
        /// set describe lines.
        /// </summary>
        private static List<LegendaItem> mkLegendaItems()
        {
            return new List<LegendaItem> {
                new LegendaItem { Color = colorAreaTouchdown, Name = "Touchdown area", Area = true },
                new LegendaItem { Color = colorAreaClamping, Name = "Clamping area", Area = true },
                new LegendaItem { Color = colorAreaLift, Name = "Lifting area", Area = true },
                new LegendaItem { Color = colorAreaNulling, Name = "Nulling area", Area = true },
                new LegendaItem { Color = colorAreaTest, Name = "Test area", Area = true },
                new LegendaItem { Color = colorAreaHoldTime, Name = "Hold time area", Area = true },
                new LegendaItem { Color = colorAreaReturnToStartPosition, Name = "Return to start position area", Area = true },
                new LegendaItem { Color = colorLineLiftDetection, Name = "Lift detecton line" },
                new LegendaItem { Color = colorLineEndOfTest, Name = "End of test line" },
            };
        }

        private void CreateGraph()
        {
            // The legend list is static, so later instances reuse the one built here.
            if (LegendaItems == null)
            {
                LegendaItems = mkLegendaItems();
            }

            // Time graphs hide both distance panels. Distance graphs show the axis-type choice
            // only when the machine setting allows it.
            if (_timegraph)
            {
                stackDistance.Visibility = Visibility.Hidden;
                stackDistanceType.Visibility = Visibility.Hidden;
                stackTime.Visibility = Visibility.Visible;
            }
            else
            {
                stackDistance.Visibility = Visibility.Visible;
                stackTime.Visibility = Visibility.Hidden;
                if (machineParameters.ShowAxisChoiceForHysteresisGraph)
                {
                    stackDistanceType.Visibility = Visibility.Visible;
                }
                else
                {
                    stackDistanceType.Visibility = Visibility.Hidden;
                }
            }

            // Without measurement details, no chart data is built and the combo handler is never
            // attached.
            if (_imeas == null)
            {
                return;
            }

            _filename = BaseMeasurement.SuggestFileNameMeasurement(_meas.MEAS_SampleNr, _meas.MEAS_MeasurementNr);
            textFileName.Text = _filename;

            _curmethodsetting = _imeas.Method;

            // Only switches MultiGraph on; a single measurement leaves it as it was.
            if (_measurements != null && _measurements.Count > 1)
            {
                MultiGraph = true;
            }

            List<ForceGraphData> samp_data = _imeas.GetMeasurementSamples();

            // For example, 1000 samples give ceil(1000/200) = 5 on the test screen, plotting every
            // fifth sample, and ceil(1000/2800) = 1 at full resolution.
            if (samp_data != null && samp_data.Count > MaxNrofMeasSamplesforTestScreenGraph)
            {
                if (_fullresolution)
                {
                    skip_counter = (int)(Math.Ceiling(samp_data.Count / (double)MaxNrofMeasSamplesforFullScreenGraph));
                }
                else
                {
                    skip_counter = (int)(Math.Ceiling(samp_data.Count / (double)MaxNrofMeasSamplesforTestScreenGraph));
                }
            }

            // Correlation multiplies every raw force. It stays 1 unless a stored result with
            // number 0 exists.
            double corr = 1;
            double threshold = GetThreshold(_imeas);

            // Reset to Total first; for peel methods, the last of X or Y found among the
            // measurement axes wins.
            SelDistanceType = ENDistanceTypes.Total;
            if (_curmethodsetting != null && _imeas != null)
            {
                _linAxis = new List<LinearAxis>();

                // Z is always a peel axis; X and Y are added only when the measurement reports
                // them.
                if (_curmethodsetting is IMethodPeel)
                {
                    _linAxis.Add(LinearAxis.Z);
                    foreach (var axis in _imeas.Axes)
                    {
                        if (axis == LinearAxis.X)
                        {
                            SelDistanceType = ENDistanceTypes.X;
                            _linAxis.Add(LinearAxis.X);
                        }

                        if (axis == LinearAxis.Y)
                        {
                            SelDistanceType = ENDistanceTypes.Y;
                            _linAxis.Add(LinearAxis.Y);
                        }
                    }
                }
                else
                {
                    _linAxis = _imeas.Axes;
                }

                // A negative factor mirrors the plotted forces so that tests in the negative
                // direction still appear the usual way up.
                if (!_curmethodsetting.HasPositiveTestDirection())
                {
                    forceunitfactor = UnitForcePreset.Factor * (-1);
                }
            }

            // EndInit sits in the finally block, so the chart leaves init mode even after an
            // exception or the early return for empty data.
            forcearea.BeginInit();

            try
            {
                // Binds the X column before data arrives, so the first render already uses the
                // chosen axis.
                SetGraphType();

                if (_meas != null)
                {
                    List<MRES_MeasurementResults> results = repository.GetMeasurementResults(_meas.MEAS_SampleNr, _meas.MEAS_MeasurementNr);
                    if (results != null)
                    {
                        List<MRES_MeasurementResults> resl = results.ToList<MRES_MeasurementResults>();
                        if (resl != null)
                        {
                            MRES_MeasurementResults firstresult = resl.Find(r => r.MRES_ResultNr == 0);
                            if (firstresult != null)
                            {
                                corr = firstresult.MRES_Correlation;
                            }
                        }
                    }
                }

                forcearea.IsContextMenuEnabled = false;
                forceChart.DisposeOnUnload = true;

                if (_meas != null)
                {
                    // Bounds are reset and then taken from the sensor. For example, MaxValue 500
                    // with factor 1 gives maxval 5 and minval -0.5, before GenerateForceGraph
                    // widens them.
                    maxval = 0;
                    minval = 0;
                    deflectionfactor = 0;


                    ISensorAssembly sensorassembly = _imeas.SensorAssembly;
                    if (sensorassembly != null)
                    {
                        ISensor sensor = sensorassembly.Sensor;
                        if (sensor != null)
                        {
                            maxval = Math.Abs(sensorassembly.MaxValue / 100.0 * forceunitfactor);
                            minval = -0.1 * maxval;

                            deflectionfactor = sensor.DeflectionConstant;
                        }
                    }

                    // Passing true makes GenerateForceGraph also draw the result and event strips,
                    // which adds marker points to the list it returns.
                    graphforce_data = GenerateForceGraph(samp_data, corr, threshold, true);
                    // With no samples at or above the threshold, the whole chart grid is hidden
                    // and no axis setup follows.
                    if (graphforce_data == null || graphforce_data.Count == 0)
                    {
                        gridChart.Visibility = Visibility.Hidden;
                        return;
                    }

                    DisplayMeasurementGraph();

                    // An explicit non-empty range wins at full resolution. Otherwise the computed
                    // bounds are passed, and their order decides which bound is scaled by 1.1.
                    if (_fullresolution && (_range.Start != _range.End))
                    {
                        YSeries.Range = _range;
                        YSeries.DesiredIntervalsCount = GetDesiredIntervalsCountY();
                    }
                    else
                    if (maxval < minval)
                    {
                        UtilsSyncfusion.SetForceAxisRange(YSeries, 1.1 * maxval, minval, GetDesiredIntervalsCountY());
                    }
                    else
                    {
                        UtilsSyncfusion.SetForceAxisRange(YSeries, 1.1 * minval, maxval, GetDesiredIntervalsCountY());
                    }

                    UtilsSyncfusion.SetChartZoomingOptions(forcearea);
                    YSeries.LabelFormat = UnitForcePreset.GetLabelFormat();
                    if (_timegraph)
                    {
                        XSeries.LabelFormat = UnitTimePreset.GetLabelFormat();
                    }
                    else
                    {
                        XSeries.LabelFormat = UnitLengthPreset.GetLabelFormat();
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
            finally
            {
                forcearea.EndInit();
            }

            // This handler is attached unless an earlier return ran. It captures the raw samples,
            // correlation and threshold so it can redraw strips for a new distance column.
            comboDist.SelectionChanged += (s, e) =>
            {
                // Ignored for time graphs and for selection changes made before the combo is
                // loaded.
                if (!_timegraph && comboDist.IsLoaded)
                {
                    SetGraphType();
                    ClearDisplayArea(XSeries);
                    ShowAreas(samp_data, graphforce_data, startposition, corr, threshold);
                }
            };
        }

        /// <summary>
        /// Full-resolution graphs get twice as many Y intervals.
        /// </summary>
        private int GetDesiredIntervalsCountY() { return _fullresolution ? 20 : 10; }

        /// <summary>
        /// The returned names must match GraphForceData property names, because they become each
        /// series' X binding path.
        /// </summary>
        private string GetColumnFromType()
        {
            if (_timegraph)
            {
                return "Time";
            }

            switch (SelDistanceType)
            {
                case ENDistanceTypes.Total:
                    return "Distance";
                case ENDistanceTypes.X:
                    return "XDistance";
                case ENDistanceTypes.Y:
                    return "YDistance";
                case ENDistanceTypes.Z:
                    return "ZDistance";
                default:
                    return "Distance";
            }
        }

        /// <summary>
        /// Rebinds every series in the chart area to the current X column.
        /// </summary>
        private void SetGraphType()
        {
            var seriesCollection = forcearea.Series;
            if (seriesCollection != null)
            {
                string column = GetColumnFromType();

                foreach (var ser in seriesCollection)
                {
                    ser.BindingPathX = column;
                }
            }
        }

        /// <summary>
        /// Sets the X axis labels and padding, turns off automatic Y ranging so CreateGraph's range
        /// is kept, and binds graphforce_data as the data source.
        /// </summary>
        private void DisplayMeasurementGraph()
        {
            if (graphforce_data != null && graphforce_data.Count > 0)
            {
                XSeries.LabelRotateAngle = 90;
                XSeries.RangePadding = ChartRangePaddingType.None;

                YSeries.LabelsMode = ChartAxisLabelsMode.ValuesOnIntervals | ChartAxisLabelsMode.AutoHide;
                YSeries.IsAutoSetRange = false;

                dataSetForce.DataSource = graphforce_data;
                if (_fullresolution)
                {
                    XSeries.DesiredIntervalsCount = 20;
                }
                else
                {
                    XSeries.DesiredIntervalsCount = 10;
                }
            }
        }

        /// <summary>
        /// Walks the raw samples in steps of skip_counter (e.g. step 5 visits 0, 5, 10) and keeps
        /// those whose corrected force reaches the threshold. It returns null when no sample
        /// qualifies or sample_data is null.
        /// </summary>
        private List<GraphForceData> GenerateForceGraph(List<ForceGraphData> sample_data, double corr, double threshold, bool showareas)
        {
            List<GraphForceData> returndata = null;
            startposition = null;

            if (sample_data != null)
            {
                // An empty sample list makes Min throw InvalidOperationException, which reaches
                // CreateGraph's catch.
                double actminval = sample_data.Min(g => g.Force * corr * forceunitfactor);
                double actmaxval = sample_data.Max(g => g.Force * corr * forceunitfactor);

                // Only widens the sensor-based bounds, then raises both to at least the threshold.
                minval = actminval < minval ? actminval : minval;
                maxval = actmaxval > maxval ? actmaxval : maxval;
                minval = minval >= threshold ? minval : threshold;
                maxval = maxval >= threshold ? maxval : threshold;

                for (int i = 0; i < sample_data.Count; i = i + skip_counter)
                {
                    ForceGraphData forcedata = (ForceGraphData)sample_data[i];
                    // The start position always comes from sample 0, even when that sample falls
                    // below the threshold and is not plotted.
                    if (i == 0)
                    {
                        startposition = new Position()
                        {
                            x = forcedata.xPos,
                            y = forcedata.yPos,
                            z = forcedata.zPos
                        };
                    }

                    // Filters on force times correlation only, without the unit factor.
                    if (forcedata.Force * corr >= threshold)
                    {
                        GraphForceData gfd = CreateForceData(forcedata, corr, startposition);

                        if (returndata == null)
                        {
                            returndata = new List<GraphForceData>();
                        }

                        returndata.Add(gfd);
                    }
                }

                // Strips are drawn only when at least one point was kept, because markers are
                // placed relative to those points.
                if (showareas && returndata != null)
                {
                    ShowAreas(sample_data, returndata, startposition, corr, threshold);
                }
            }

            return returndata;
        }

        /// <summary>
        /// Marker width is 4 at full resolution, otherwise 1 + skip/2 in integer steps; for
        /// example, skip 5 gives 3. Result forces only add points, event pairs draw areas, and
        /// single events draw lines.
        /// </summary>
        private void ShowAreas(List<ForceGraphData> sample_data, List<GraphForceData> returndata, Position startposition, double corr, double threshold)
        {
            double width = _fullresolution ? 4 : 1 + (int)(skip_counter / 2);

            List<ITestResult> testresults = _imeas.TestResults;
            if (testresults != null)
            {
                // Each result is used only when its value reaches the threshold. AddForceValue
                // then makes sure the matching sample is among the plotted points.
                ITestResult touchdown_force = testresults.Find(t => t.TestResultType == TestResultType.TouchdownForce);
                if (touchdown_force != null && touchdown_force.Value >= threshold)
                {
                    AddForceValue(touchdown_force.Value, width, sample_data, returndata, startposition, corr, threshold);
                }

                ITestResult auto_touchdown_force = testresults.Find(t => t.TestResultType == TestResultType.TouchdownForce);
                if (auto_touchdown_force != null && auto_touchdown_force.Value >= threshold)
                {
                    AddForceValue(auto_touchdown_force.Value, width, sample_data, returndata, startposition, corr, threshold);
                }

                ITestResult peak_force = testresults.Find(t => t.TestResultType == TestResultType.ForcePeakValue);
                if (peak_force != null && peak_force.Value >= threshold)
                {
                    AddForceValue(peak_force.Value, width, sample_data, returndata, startposition, corr, threshold);
                }
            }

            List<IMeasurementEvent> testevents = _imeas.MeasurementEvents;
            if (testevents != null)
            {
                // Start and end areas are drawn only on time graphs, and only when both events of
                // a pair exist.
                if (_timegraph)
                {
                    IMeasurementEvent start_lifting_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.LiftStarted);
                    IMeasurementEvent end_lifting_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.LiftEnded);
                    if (start_lifting_area != null && end_lifting_area != null)
                    {
                        DisplayVerticalArea(start_lifting_area.SampleIndex, end_lifting_area.SampleIndex, colorAreaLift, sample_data, returndata, startposition, corr, threshold);
                    }

                    IMeasurementEvent start_test_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.TestStart);
                    IMeasurementEvent end_test_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.TestEnd);
                    if (start_test_area != null && end_test_area != null)
                    {
                        DisplayVerticalArea(start_test_area.SampleIndex, end_test_area.SampleIndex, colorAreaTest, sample_data, returndata, startposition, corr, threshold);
                    }

                    IMeasurementEvent start_touchdown_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.TouchdownStart);
                    IMeasurementEvent touchdown_loaded_event = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.TouchdownEnd);
                    if (start_touchdown_area != null && touchdown_loaded_event != null)
                    {
                        DisplayVerticalArea(start_touchdown_area.SampleIndex, touchdown_loaded_event.SampleIndex, colorAreaTouchdown, sample_data, returndata, startposition, corr, threshold);
                    }

                    IMeasurementEvent start_nulling_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.NullingStarted);
                    IMeasurementEvent end_nulling_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.NullingEnded);
                    if (start_nulling_area != null && end_nulling_area != null)
                    {
                        DisplayVerticalArea(start_nulling_area.SampleIndex, end_nulling_area.SampleIndex, colorAreaNulling, sample_data, returndata, startposition, corr, threshold);
                    }

                    IMeasurementEvent start_clamp_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.ClampStarted);
                    IMeasurementEvent end_clamp_area = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.ClampEnded);
                    if (start_clamp_area != null && end_clamp_area != null)
                    {
                        DisplayVerticalArea(start_clamp_area.SampleIndex, end_clamp_area.SampleIndex, colorAreaClamping, sample_data, returndata, startposition, corr, threshold);
                    }
                }

                // The lift detection line is drawn on both time and distance graphs.
                IMeasurementEvent lift_detected_line = testevents.Find(e => e.MeasurementEventType == MeasurementEventType.LiftDetected);
                if (lift_detected_line != null)
                {
                    DisplayVerticalLine(lift_detected_line.SampleIndex, width, colorLineLiftDetection, sample_data, returndata, startposition, corr, threshold);
                }

                var peakfinder_peaks = testevents.FindAll(e => e.MeasurementEventType == MeasurementEventType.PeakfinderPeak);
                // Troughs are only searched for when at least one peak event exists.
                if (peakfinder_peaks != null && peakfinder_peaks.Count > 0)
                {
                    foreach (var peak in peakfinder_peaks)
                    {
                        DisplayVerticalLine(peak.SampleIndex, width, colorPeakFinderPeaks, sample_data, returndata, startposition, corr, threshold);
                    }

                    var peakfinder_troughs = testevents.FindAll(e => e.MeasurementEventType == MeasurementEventType.PeakfinderTrough);
                    foreach (var trough in peakfinder_troughs)
                    {
                        DisplayVerticalLine(trough.SampleIndex, width, ColorPeakFinderTroughs, sample_data, returndata, startposition, corr, threshold);
                    }
                }
            }

            //show area of the result, which is determined by the current method
            DisplayAreaOfInterest(_curmethodsetting, returndata);
        }

        /// <summary>
        /// Uses the plotted point with this sample index. When thinning skipped it, the raw sample
        /// is converted and inserted in index order: with plotted 0, 5, 10 and index 7,
        /// FindLastIndex gives 1 and the point goes in at 2. Unknown indexes draw nothing.
        /// </summary>
        private void DisplayVerticalLine(uint sampleindex, double width, Color linecolor, List<ForceGraphData> sample_data, List<GraphForceData> returndata, Position startposition, double corr, double threshold)
        {
            GraphForceData tip = returndata.Find(s => s.IndexNr == sampleindex);
            if (tip == null)
            {
                ForceGraphData fgd = sample_data.Find(s => s.Index == sampleindex);
                if (fgd != null)
                {
                    GraphForceData newtip = CreateForceData(fgd, corr, startposition);
                    //insert newtip after fdg (which is located before the new tip
                    int lastitem = returndata.FindLastIndex(r => r.IndexNr < sampleindex);
                    // When no plotted point has a lower index, FindLastIndex returns -1, so the
                    // point goes in at the front.
                    returndata.Insert(lastitem + 1, newtip);

                    DisplayArea(linecolor, newtip, width, XSeries);
                }
            }
            else
            {
                DisplayArea(linecolor, tip, width, XSeries);
            }
        }

        /// <summary>
        /// Finds or inserts the start and end points in index order, as DisplayVerticalLine does.
        /// These points are added regardless of the threshold, and the area is drawn only when both
        /// exist.
        /// </summary>
        private void DisplayVerticalArea(uint startindex, uint endindex, Color color, List<ForceGraphData> sample_data, List<GraphForceData> returndata, Position startposition, double corr, double threshold)
        {
            GraphForceData start = returndata.Find(s => s.IndexNr == startindex);
            GraphForceData end = returndata.Find(s => s.IndexNr == endindex);
            GraphForceData startarea = null;
            GraphForceData endarea = null;

            if (start == null)
            {
                ForceGraphData fgd = sample_data.Find(s => s.Index == startindex);
                if (fgd != null)
                {
                    startarea = CreateForceData(fgd, corr, startposition);
                    //insert newtip after fdg (which is located before the new tip
                    int lastitem = returndata.FindLastIndex(r => r.IndexNr < startindex);
                    returndata.Insert(lastitem + 1, startarea);
                }
            }
            else
            {
                startarea = start;
            }

            if (end == null)
            {
                ForceGraphData fgd = sample_data.Find(s => s.Index == endindex);
                if (fgd != null)
                {
                    endarea = CreateForceData(fgd, corr, startposition);
                    //insert newtip after fdg (which is located before the new tip
                    int lastitem = returndata.FindLastIndex(r => r.IndexNr < endindex);
                    returndata.Insert(lastitem + 1, endarea);
                }
            }
            else
            {
                endarea = end;
            }

            if (startarea != null && endarea != null)
            {
                DisplayArea(color, startarea, endarea, XSeries);
            }
        }

        /// <summary>
        /// Finds the first raw sample whose force exactly equals the result value, before
        /// correlation or unit scaling. Its point is inserted in index order if thinning skipped
        /// it; nothing is drawn here.
        /// </summary>
        private void AddForceValue(double force, double width, List<ForceGraphData> sample_data, List<GraphForceData> returndata, Position startposition, double corr, double threshold)
        {
            ForceGraphData data = sample_data.Find(f => f.Force == force);
            if (data != null)
            {
                GraphForceData tip = returndata.Find(r => r.IndexNr == data.Index);
                if (tip == null)
                {
                    tip = CreateForceData(data, corr, startposition);
                    //insert newtip after fdg (which is located before the new tip
                    int lastitem = returndata.FindLastIndex(r => r.IndexNr < data.Index);
                    returndata.Insert(lastitem + 1, tip);
                }
            }
        }

        /// <summary>
        /// Converts one raw sample to a chart point. For example, deflection 0.001 and force 200
        /// with a positive factor give a correction of 0.2, so a total travel of 1.5 becomes 1.3
        /// times distunitfactor. Time is passed through unchanged because returnposition stays 0.
        /// </summary>
        private GraphForceData CreateForceData(ForceGraphData data, double corr, Position startposition)
        {
            double returnposition = 0;

            Position newposition = new Position()
            {
                x = data.xPos,
                y = data.yPos,
                z = data.zPos
            };

            // Returns the total travel and also each axis's travel from the start position,
            // limited to the axes in _linAxis.
            double total = Position.Distance(startposition, newposition, _linAxis, out double xdist, out double ydist, out double zdist);
            double corrfactor = deflectionfactor * (forceunitfactor > 0 ? 1 : -1) * data.Force;
            double force = data.Force * corr * forceunitfactor;

            GraphForceData fdat = new GraphForceData
            {
                IndexNr = data.Index,
                Time = data.Time - returnposition,
                Distance = (total - corrfactor) * distunitfactor,
                XDistance = (xdist - corrfactor) * distunitfactor,
                YDistance = (ydist - corrfactor) * distunitfactor,
                ZDistance = (zdist - corrfactor) * distunitfactor,
                Force = force,
                dADCdT = dfdttographfactor * data.dFdt
            };
            return fdat;
        }

        /// <summary>
        /// Shows the method's limit area. Nothing changes when the method has no graph settings;
        /// otherwise the X area is hidden first and shown only when X limiting is on and the method
        /// is not a peel method or the X column is not Total.
        /// </summary>
        private void DisplayAreaOfInterest(IMethod method, List<GraphForceData> graphDatas)
        {
            MeasurementGraphSettings mgs = method?.MeasurementGraphSettings;


            CalculateTimeToUserPreference calctime = new CalculateTimeToUserPreference();
            CalculateLengthToUserPreference calclength = new CalculateLengthToUserPreference();
            CalculateForceToUserPreference calcforce = new CalculateForceToUserPreference();
            IMethodPeel methodpeel = method as IMethodPeel;

            if (mgs != null)
            {
                xLimitArea.Visibility = Visibility.Hidden;
                if (mgs.LimitXAxis)
                {
                    if (methodpeel == null || SelDistanceType != ENDistanceTypes.Total)
                    {
                        xLimitArea.Interior = new SolidColorBrush(colorAreaSelect);
                        xLimitArea.Visibility = Visibility.Visible;

                        GraphForceData start = null;
                        GraphForceData end = null;
                        // Limits are taken as times when the unit text equals the time unit; any
                        // other unit text is read as length.
                        if (mgs.AxisXUnit == UnitTimePreset.UnitInBrackets)
                        {
                            double startlimit = (double)calctime.Convert(mgs.DomainMinX, typeof(double), null, UnitTimePreset.Culture);
                            double endlimit = (double)calctime.Convert(mgs.DomainMaxX, typeof(double), null, UnitTimePreset.Culture);

                            if (_timegraph)
                            {
                                xLimitArea.Start = startlimit;
                                xLimitArea.Width = endlimit - startlimit;
                            }
                            else
                            {
                                // On distance graphs, time limits become the distances of the
                                // first point at or after the start time and the last at or before
                                // the end time; the area is left unchanged if either is missing.
                                start = graphDatas.Find(g => g.Time >= startlimit);
                                end = graphDatas.FindLast(g => g.Time <= endlimit);

                                if (start != null && end != null)
                                {
                                    xLimitArea.Start = start.GetDistance(SelDistanceType);
                                    xLimitArea.Width = end.GetDistance(SelDistanceType) - start.GetDistance(SelDistanceType);
                                }
                            }
                        }
                        else
                        {
                            double startlimit = (double)calclength.Convert(mgs.DomainMinX, typeof(double), null, UnitLengthPreset.Culture);
                            double endlimit = (double)calclength.Convert(mgs.DomainMaxX, typeof(double), null, UnitLengthPreset.Culture);
                            if (_timegraph)
                            {
                                // On time graphs, length limits are mapped to times through the
                                // current distance column in the same way.
                                start = graphDatas.Find(g => g.GetDistance(SelDistanceType) >= startlimit);
                                end = graphDatas.FindLast(g => g.GetDistance(SelDistanceType) <= endlimit);

                                if (start != null && end != null)
                                {
                                    xLimitArea.Start = start.Time;
                                    xLimitArea.Width = end.Time - start.Time;
                                }
                            }
                            else
                            {
                                xLimitArea.Start = startlimit;
                                xLimitArea.Width = endlimit - startlimit;
                            }
                        }
                    }
                }

                // Force limits are converted to the user's force unit and shown as a horizontal
                // band; otherwise the band is hidden.
                if (mgs.LimitYAxis)
                {
                    double startlimit = (double)calcforce.Convert(mgs.DomainMinY, typeof(double), null, UnitForcePreset.Culture);
                    double endlimit = (double)calcforce.Convert(mgs.DomainMaxY, typeof(double), null, UnitForcePreset.Culture);

                    yLimitArea.Start = startlimit;
                    yLimitArea.Width = endlimit - startlimit;

                    yLimitArea.Interior = new SolidColorBrush(colorAreaSelect);
                    yLimitArea.Visibility = Visibility.Visible;
                }
                else
                {
                    yLimitArea.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Logs the click and saves the chart image; errors go to Utils.HandleException.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSave_Click");
            try
            {
                UtilsSyncfusion.SaveGraph(forceChart, null);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        /// <summary>
        /// Zoom factor 1 on both axes returns them to the unzoomed view.
        /// </summary>
        private void ButtonZoomReset_Click(object sender, RoutedEventArgs e)
        {
            XSeries.ZoomFactor = 1;
            YSeries.ZoomFactor = 1;
        }

        /// <summary>
        /// The report opens read-only, and only after the chart image was saved for it.
        /// </summary>
        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonPrint_Click");
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(forceChart))
                {
                    GraphReport.Show(Window.GetWindow(this), machineParameters, WELRORA.CondorSigma.Resources.Hysteresis_graph, false);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        /// <summary>
        /// Same as print but opens the report in edit mode.
        /// </summary>
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonEdit_Click");
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(forceChart))
                {
                    GraphReport.Show(Window.GetWindow(this), machineParameters, WELRORA.CondorSigma.Resources.Hysteresis_graph, true);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        /// <summary>
        /// One chart point. The property names are the binding paths that GetColumnFromType
        /// returns, and IndexNr keeps the raw sample index so markers can find or insert points.
        /// </summary>
        private class GraphForceData
        {
            public uint IndexNr { get; set; }
            public double Force { get; set; }
            public double dADCdT { get; set; }
            public double Distance { get; set; }
            public double XDistance { get; set; }
            public double YDistance { get; set; }
            public double ZDistance { get; set; }
            public double Time { get; set; }

            /// <summary>
            /// Unknown distance types fall back to total distance, as GetColumnFromType does.
            /// </summary>
            public double GetDistance(ENDistanceTypes disttype)
            {
                switch (disttype)
                {
                    case ENDistanceTypes.Total:
                        return Distance;
                    case ENDistanceTypes.X:
                        return XDistance;
                    case ENDistanceTypes.Y:
                        return YDistance;
                    case ENDistanceTypes.Z:
                        return ZDistance;
                    default:
                        return Distance;
                }
            }
        }

        #region lineseriescolorsettings

        /// <summary>
        /// The colours are static, so a change made through a property setter applies to every
        /// instance's later drawing.
        /// </summary>
        private static Color colorAreaTouchdown = Color.FromArgb(63, 221, 160, 221);
        private static Color colorAreaReturnToStartPosition = Colors.PowderBlue;
        private static Color colorAreaTest = Color.FromArgb(31, 0, 200, 0);
        private static Color colorAreaNulling = Color.FromArgb(255, 0, 200, 200);
        private static Color colorAreaClamping = Color.FromArgb(63, 250, 128, 114);
        private static Color colorAreaHoldTime = Color.FromArgb(31, 0, 200, 200);
        private static Color colorLineEndOfTest = Color.FromArgb(143, 210, 105, 30);
        private static Color colorLineLiftDetection = Color.FromArgb(255, 189, 42, 51);

        private static Color colorAreaLift = Color.FromArgb(31, 189, 42, 51);

        private static Color colorPeakFinderPeaks = Colors.Blue;
        private static Color colorPeakFinderTroughs = Colors.Purple;
        private static Color colorMaxResult = Colors.DarkBlue;
        private static Color colorEndResult = Colors.Green;

        private static Color colorAreaSelect = Color.FromArgb(24, 95, 24, 82);

        /// <summary>
        /// Writes the shared static trough colour that ShowAreas uses for peak finder troughs.
        /// </summary>
        public Color ColorPeakFinderTroughs
        {
            get => colorPeakFinderTroughs;
            set => colorPeakFinderTroughs = value;
        }

        public Color ColorMaxResult
        {
            get => colorMaxResult;
            set => colorMaxResult = value;
        }

        public Color ColorEndResult
        {
            get => colorEndResult;
            set => colorEndResult = value;
        }
        #endregion
    }
}
