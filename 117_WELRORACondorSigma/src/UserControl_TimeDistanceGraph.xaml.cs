/*
 * Builds a distance-over-time or velocity-over-time chart from a bond-tester measurement's
 * position and force samples, and offers save, print, report-edit and zoom-reset actions on it.
 * The measurement constructor first picks a sampling step that thins the samples toward about 400
 * points unless full resolution is requested. It then turns each kept sample into a time, distance
 * and velocity point and binds that list to the chart. Double-clicking the compact chart opens a
 * new full-resolution instance in its own window. UtilsSyncfusion holds shared chart helpers for
 * exporting images or XPS with white area backgrounds, writing the report image, hiding zoom
 * buttons and fixing a rounded axis range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Syncfusion.Windows.Chart;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MoveApi;

namespace WELRORA.CondorSigma
{
    public partial class UserControlTimeDistanceGraph
    {
        /// <summary>
        /// One plotted point, with Time and Distance already scaled by the unit presets and
        /// Velocity derived from the previously kept point.
        /// </summary>
        private struct DistTimeData
        {
            public double Time { get; set; }
            public double Distance { get; set; }
            public double Velocity { get; set; }
        }

        private IMeasurement _meas;
        private IMethod method;
        private bool _fullresolution;
        private bool _velocity;
        private TestResultType _resulttype;
        private double deflectionfactor;
        private readonly MachineParameters machineParameters;
        /// <summary>
        /// Target number of points for the compact chart; integer division of the sample count by
        /// this value gives the sampling step.
        /// </summary>
        public const int MaxNrofMeasSamplesforGraph = 400;
        /// <summary>
        /// Step between kept samples; the default of 1 keeps every sample and is also used at full
        /// resolution.
        /// </summary>
        private int skip_counter = 1;
        /// <summary>
        /// Read once when the instance is created, so a later change to the length preset does not
        /// rescale an existing chart.
        /// </summary>
        private double distunitfactor = UnitLengthPreset.Factor;
        /// <summary>
        /// Filled by GenerateForceGraph and bound as the chart's data source.
        /// </summary>
        private List<DistTimeData> disttime_data = new List<DistTimeData>();

        /// <summary>
        /// Loads the XAML and the machine parameters; the Edit button's visibility is decided from
        /// the current user only once the control is loaded.
        /// </summary>
        public UserControlTimeDistanceGraph()
        {
            this.InitializeComponent();
            machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            this.Loaded += (s, e) =>
            {
                try
                {
                    ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(machineParameters.CurrentUser);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);

                }
            };
        }

        public UserControlTimeDistanceGraph(IMeasurement meas, TestResultType resulttype, bool velocity, bool fullresolution)
            : this()
        {
            _meas = meas;
            _resulttype = resulttype;
            _fullresolution = fullresolution;
            _velocity = velocity;

            // Samples are read before any checks because both the sampling step and the graph
            // generation depend on them.
            List<ForceGraphData> sampleData = ((IMeasurementRequiringBondTester)meas).GetMeasurementSamples();
            if (!fullresolution && sampleData != null)
            {
                if (sampleData.Count > MaxNrofMeasSamplesforGraph)
                {
                    // Integer division truncates the step, so 1000 samples give 1000 / 400 = 2 and
                    // 500 points are plotted; at 799 samples the step is 1 and all are kept.
                    skip_counter = Convert.ToInt32(sampleData.Count / MaxNrofMeasSamplesforGraph);
                }
            }
            if (_meas != null)
            {
                // Without a sensor assembly or sensor, deflectionfactor stays 0 and distances are
                // not corrected for sensor bending.
                var sensorAssembly = ((IMeasurementRequiringBondTester)_meas).SensorAssembly;
                if (sensorAssembly != null)
                {
                    var sensor = sensorAssembly.Sensor;
                    if (sensor != null)
                        deflectionfactor = sensor.DeflectionConstant;
                }

                method = ((IMeasurementRequiringBondTester)meas).Method;
                // The graph is only built and displayed when the measurement has a method;
                // otherwise the chart stays unconfigured and empty.
                if (method != null)
                {
                    GenerateForceGraph(sampleData);
                    DisplayMeasurementGraph();
                }
            }
        }

        /// <summary>
        /// Configures the series, axes and data binding for the mode chosen at construction; the
        /// chart is left untouched when there are no points.
        /// </summary>
        private void DisplayMeasurementGraph()
        {
            // BeginInit batches the chart changes, and EndInit sits in the finally block so the
            // chart is never left in its init state after an exception.
            disttimeChart.BeginInit();
            try
            {
                if (disttime_data != null && disttime_data.Count > 0)
                {
                    dataSetDistTime.Label = GetLabelOrTitle(_velocity);
                    if (_velocity)
                    {
                        dataSetDistTime.BindingPathsY = new string[] { WELRORA.CondorSigma.Resources.Velocity };
                        disttimeYSeries.Header = WELRORA.CondorSigma.Resources.Velocity + " [" + UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit + "]";
                    }
                    else
                    {
                        dataSetDistTime.BindingPathsY = new string[] { WELRORA.CondorSigma.Resources.Distance };
                        disttimeYSeries.Header = WELRORA.CondorSigma.Resources.Distance + " " + UnitLengthPreset.UnitInBrackets; 
                    }                    

                    disttimearea.IsContextMenuEnabled = false;
                    disttimeChart.DisposeOnUnload = true;
                    // A full-resolution chart is shown in a larger window, so it asks for 20 axis
                    // intervals instead of 10.
                    if (_fullresolution)
                    {
                        disttimeXSeries.DesiredIntervalsCount = 20;
                        disttimeYSeries.DesiredIntervalsCount = 20;
                    }
                    else {
                        disttimeXSeries.DesiredIntervalsCount = 10;
                        disttimeYSeries.DesiredIntervalsCount = 10;
                    }
                    disttimeXSeries.LabelRotateAngle = 90;
                    disttimeXSeries.Header = WELRORA.CondorSigma.Resources.Time + " " + UnitTimePreset.UnitInBrackets;

                    // The data source is assigned after the axes and labels are configured, so the
                    // chart binds to fully set-up series.
                    dataSetDistTime.DataSource = disttime_data;
                    UtilsSyncfusion.SetChartZoomingOptions(disttimearea);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                disttimeChart.EndInit();
            }
        }


        /// <summary>
        /// The first kept sample fixes the reference position and start time. Every later point's
        /// distance from that reference is measured with the measurement's Axes. That distance is
        /// reduced by deflectionfactor times the absolute force to remove sensor bending. For
        /// example, a 0.05 distance with deflection 0.001 and force 10 gives 0.05 - 0.01 = 0.04
        /// before unit scaling.
        /// </summary>
        private void GenerateForceGraph(List<ForceGraphData> sampleData)
        {
            double? beginTime = null;
            disttime_data.Clear();
            Position pos = null;
            if (sampleData != null)
            {
                DistTimeData prev = new DistTimeData();
                // Stepping by skip_counter means the reference is always sample 0 and velocities
                // are taken between kept samples, not between raw neighbours.
                for (int val = 0; val < sampleData.Count; val = val + skip_counter)
                {
                    var currentData = sampleData[val];

                    DistTimeData graphdata = new DistTimeData();
                    double dist = 0;
                    if (pos == null)
                    {
                        pos = new Position();
                        pos.x = currentData.xPos;
                        pos.y = currentData.yPos;
                        pos.z = currentData.zPos;
                    }
                    else
                    {
                        Position pos2 = new Position();
                        pos2.x = currentData.xPos;
                        pos2.y = currentData.yPos;
                        pos2.z = currentData.zPos;
                        // The first point keeps dist at 0, so its plotted distance is only the
                        // negative deflection term.
                        dist = Position.Distance(pos, pos2, ((IMeasurementRequiringBondTester)_meas).Axes);
                    }

                    double tdiff = 0;
                    if (beginTime == null)
                    {
                        beginTime = currentData.Time;
                    }
                    // Abs keeps time non-negative even if sample times are not in ascending order.
                    tdiff = Math.Abs(currentData.Time - (double)beginTime);

                    graphdata.Distance = (Math.Abs(dist) - deflectionfactor * Math.Abs(currentData.Force)) * distunitfactor;
                    graphdata.Time = tdiff * UnitTimePreset.Factor;
                    graphdata.Velocity = 0;
                    // The first point has Time 0, so its velocity is 0. A point is also not used
                    // as a predecessor when its time is 0. Velocity is the absolute change in
                    // distance over the absolute change in time: previous (0.2, 1.0) and current
                    // (0.3, 1.5) give 0.1 / 0.5 = 0.2.
                    if (prev.Time > 0) 
                    {
                        double distdiff = Math.Abs(graphdata.Distance - prev.Distance);
                        double timediff = Math.Abs(graphdata.Time - prev.Time);
                        // Two kept samples with the same timestamp leave Velocity at 0 instead of
                        // dividing by zero.
                        if (timediff != 0)
                           graphdata.Velocity = distdiff / timediff;
                    }
                    prev = graphdata;
                    disttime_data.Add(graphdata);
                    
                }
            }
        }

        /// <summary>
        /// Only the compact chart reacts, so the full-resolution copy does not open further
        /// windows. The copy rebuilds its points from the measurement's samples with a step of 1.
        /// </summary>
        private void disttimeChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this, "disttimeChart_MouseDoubleClick");
            if (!_fullresolution)
            {
                var uc = new UserControlTimeDistanceGraph(_meas, _resulttype, _velocity, true);
                var window = new WindowLargeGraph(uc)
                {
                    Owner = Window.GetWindow(this),
                    ShowInTaskbar = true
                };
                window.Show();
            }
        }

        /// <summary>
        /// A null file name makes SaveGraph ask the user for the target file.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSave_Click");
            try
            {
                UtilsSyncfusion.SaveGraph(this.disttimeChart, null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

        }
        private void ButtonZoomReset_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonZoomReset_Click");

            // A factor of 1 on both axes undoes any zoom applied through the chart area.
            this.disttimeXSeries.ZoomFactor = 1;
            this.disttimeYSeries.ZoomFactor = 1;
        }
        
        /// <summary>
        /// The same text serves as the series label and as the report title.
        /// </summary>
        private static string GetLabelOrTitle(bool velocity)
        {
            if (!velocity)
                return WELRORA.CondorSigma.Resources.Distance_time_graph;
            return WELRORA.CondorSigma.Resources.Velocity_time_graph;
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonEdit_Click");
            try
            {
                // The report is only opened after the chart image has been written to the report
                // directory, so GraphReport is shown only when SaveGraphForReport returns true.
                if (UtilsSyncfusion.SaveGraphForReport(this.disttimeChart))
                {
                    GraphReport.Show(Window.GetWindow(this), machineParameters, GetLabelOrTitle(_velocity), true);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonPrint_Click");
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(this.disttimeChart))
                {
                    // Same flow as the Edit button, but GraphReport receives false as its last
                    // argument.
                    GraphReport.Show(Window.GetWindow(this), machineParameters, GetLabelOrTitle(_velocity), false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

    }

    public static class UtilsSyncfusion
    {
        /// <summary>
        /// An empty or null file name shows a save dialog, and cancelling it leaves the name empty
        /// so nothing is written. Non-null area backgrounds are switched to white for the export
        /// and restored in the finally block.
        /// </summary>
        public static void SaveGraph( Chart chartControl, string fileName)
        {
            var oldBackgroundColors = new List<Brush>();
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    SaveFileDialog dlg = new SaveFileDialog()
                    {
                        // Set filter for file extension and default file extension
                        Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif|XPS file|*.xps",
                        Title = WELRORA.CondorSigma.Resources.Save_chart_as_bitmap_image_file_or_xps_file
                    };
                    dlg.ShowDialog();
                    fileName = dlg.FileName;
                }
                if (!string.IsNullOrEmpty(fileName))
                {
                    foreach (ChartArea area in chartControl.Areas)
                    {
                        if (area.Background != null)
                        {
                            oldBackgroundColors.Add(area.Background);
                            area.Background = Brushes.White;
                        }
                    }
                    // UpdateLayout makes the white backgrounds render before the chart is
                    // exported.
                    chartControl.UpdateLayout();

                    // Only an extension of exactly ".xps" goes to SaveToXps; every other name goes
                    // to Save.
                    if (Path.GetExtension(fileName) == ".xps")
                    {
                        Trace.WriteLine("save to xps");
                        chartControl.SaveToXps(fileName);
                    }
                    else
                    {
                        Trace.WriteLine("save to non xps");
                        chartControl.Save(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                var areas = chartControl.Areas;
                if (areas != null)
                {
                    // The saved list holds only non-null backgrounds, so it lines up index by
                    // index with the areas only when every area had one. If not, nothing is
                    // restored.
                    if(oldBackgroundColors.Count == areas.Count) 
                    {
                        for(var index = 0; index<areas.Count;index++) 
                        {
                            var backgroundbrush = oldBackgroundColors[index];
                            var chartArea = areas[index];
                            if (backgroundbrush != null && chartArea != null)
                            {
                                chartArea.Background = backgroundbrush;
                            }                            
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the chart to a fixed graph.png in the report directory. Any existing file is
        /// first set to Normal attributes, clearing read-only, and deleted. Returns false only when
        /// an exception reaches this method's own catch.
        /// </summary>
        public static Boolean SaveGraphForReport(Chart chartControl)
        {
            try
            {
                string graphpath = Path.Combine(((MachineParameters)Context.GetInstance().MachineParameters).ReportDir, "graph.png");
                if (File.Exists(graphpath))
                {
                    File.SetAttributes(graphpath, FileAttributes.Normal);
                    File.Delete(graphpath);
                }
                UtilsSyncfusion.SaveGraph(chartControl, graphpath);
                return true;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            return false;
        }
        /// <summary>
        /// Hides all five zoom buttons on the area and executes SwitchZooming on it, so zooming is
        /// driven without those buttons.
        /// </summary>
        public static void SetChartZoomingOptions(ChartArea chartArea)
        {
            try
            {
                var visibility = Visibility.Collapsed;
                ChartZoomingToolkit.SetZoomInButtonVisibility(chartArea, visibility);
                ChartZoomingToolkit.SetZoomOutButtonVisibility(chartArea, visibility);
                ChartZoomingToolkit.SetZoomCloseButtonVisibility(chartArea, visibility);
                ChartZoomingToolkit.SetZoomResetButtonVisibility(chartArea, visibility);
                ChartZoomingToolkit.SetZoomPanningButtonVisibility(chartArea, visibility);
                ChartAreaCommands.SwitchZooming.Execute(null, chartArea);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        /// <summary>
        /// Fixes a rounded axis range whose bounds are whole multiples of the interval. With min 0,
        /// max 50 and 10 intervals, min becomes -5 and the raw interval is 55 / 10 = 5.5, which
        /// rounds to 6. Min becomes floor(-5 / 6) * 6 = -6. Since -6 + 60 = 54 is above 50, the
        /// range is -6 to 54.
        /// </summary>
        public static void SetForceAxisRange(ChartAxis yaxis, double minval, double maxval, int desiredintervalcount)
        {
            try
            {
                // A non-negative minimum is replaced by a tenth of the maximum below zero, so the
                // axis always shows a band under zero.
                if (minval >= 0)
                {
                    minval = -1 * Math.Abs(maxval / 10);
                }
                double interval = (Math.Abs(maxval) + Math.Abs(minval)) / desiredintervalcount;
                double pownrofdecimals = Math.Log10(interval);
                if (pownrofdecimals < 0)
                {   // e.g. interval is 1/100 the power is -2 but multiplier must be 0.1 because interval must be an integer so floor
                    pownrofdecimals = Math.Floor(pownrofdecimals);
                }
                else
                {   // e.g. interval is 10 the power is 1 but mutiplier must be 1 because interval must be an integer so truncate
                    pownrofdecimals = Math.Truncate(pownrofdecimals);
                }
                // For a raw interval of 0.055, log10 is about -1.26, which floors to -2, giving a
                // multiplier of 0.01; ceiling(5.5) gives 6, so the interval becomes 0.06.
                var requestedmultipierforinterval = Math.Pow(10, pownrofdecimals);
                double intervalmultiplier = Math.Ceiling(interval / requestedmultipierforinterval); // interval factor, multiplier must be an integer (1,2,3,4,5,6,7,8,9) so round up
                interval = intervalmultiplier * requestedmultipierforinterval;
                //// make min-max so min and max are multiples of the interval ////
                minval = Math.Floor(minval / interval) * interval;
                // If the intervals starting at min only reach max or fall short, the interval
                // grows by one step. With min -5 and max 55, interval 6 and min -6 give -6 + 60 =
                // 54 <= 55, so the interval becomes 7, min -7 and max -7 + 70 = 63.
                if (minval + desiredintervalcount * interval <= maxval)
                {
                    interval = (intervalmultiplier + 1) * requestedmultipierforinterval;
                    minval = Math.Floor(minval / interval) * interval;
                }
                maxval = minval + desiredintervalcount * interval;
                // Auto-ranging is switched off and the range fixed, so the chart keeps the
                // computed interval and bounds instead of choosing its own.
                yaxis.IsAutoSetRange = false;
                yaxis.DoubleDisplayUnit = DoubleUnits.None;
                yaxis.RangeCalculationMode = RangeCalculationMode.FixedRange;
                yaxis.Interval = interval;
                yaxis.DesiredIntervalsCount = desiredintervalcount;
                yaxis.ValueType = ChartValueType.Double;
                yaxis.Range = new DoubleRange(minval, maxval);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

    }
}
