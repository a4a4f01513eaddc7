/*
 * Draws a trend chart of one test result type across the measurements of one sample, with optional
 * control-limit bands. The parameterized constructor waits for the Loaded event, then stores the
 * sample and result type, sets the Y header, and calls LoadGraph before ShowControlLimits.
 * LoadGraph fetches the sample's measurements, flattens their results, keeps the rows for the
 * chosen type, scales them and binds every chart series to that list. ShowControlLimits then picks
 * the matching "Avg" statistics entry and applies series visibility, a fixed Y range and the limit
 * bands. The buttons save the chart image and open a report, either to print or to edit, or save
 * the graph directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Syncfusion.Windows.Chart;
using WELRORA.SPCDatabase;
using WELRORA.MeasurementResultStats;
using WELRORA.Statistics;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.ReportGeneratorUtilsStimulsoft;
namespace WELRORA.CondorSigma
{
    public partial class UserControlSampleLineGraph : UserControl
    {
        private int _sampleNr;
        private TestResultType _resulttype;
        /// <summary>
        /// Byte copy of the result type, compared against MRES_ResultNr when rows are filtered.
        /// </summary>
        private Byte _type;
        private MachineParameters machineParameters;
        private ITesterRepository repository;

        /// <summary>
        /// Rebuilt on each LoadGraph call and shared as the DataSource of every series.
        /// </summary>
        List<MeasurementResult> measresults;

        public UserControlSampleLineGraph()
        {
            InitializeComponent();

            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;
        }

        public UserControlSampleLineGraph(int sampleNr, TestResultType type, SPCParametersForStatistics spcparameters)
            : this()
        {
            // All setup runs inside Loaded, so it repeats whenever WPF raises Loaded again; any
            // exception goes to Utils.HandleException and does not escape the event handler.
            Loaded += (s, e) =>
            {
                try
                {
                    _sampleNr = sampleNr;
                    _resulttype = type;
                    _type = (Byte)type;

                    // The helper's return value is assigned directly as the edit button's
                    // Visibility for the current user.
                    ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(machineParameters.CurrentUser);

                    syncYSeries.Header = string.Format("Y axis: {0} {1}", TestResultUtils.TestResultType2a(type), UnitCurrentTestResultPreset.UnitInBrackets);

                    // Order matters: series must be bound before ShowControlLimits changes their
                    // visibility and the Y range.
                    LoadGraph();
                    ShowControlLimits(spcparameters, ENControlLimitTypes.AllMeasurementStatistics);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        #region Do Work

        private void LoadGraph()
        {
            // BeginInit batches the chart updates; EndInit sits in finally so it also runs when
            // loading throws.
            chartBoxPlot.BeginInit();

            try
            {
                measresults = new List<MeasurementResult>();

                // With LimitNrofrecords set, Nrofrecords is passed as the limit, otherwise null; a
                // null measurement list leaves list null through the ?. operator, and each
                // measurement triggers its own GetMeasurementResults query.
                List<MRES_MeasurementResults> list = repository.GetMeasurementsForSampleNr(_sampleNr, machineParameters.LimitNrofrecords ? machineParameters.Nrofrecords : (int?)null)?.SelectMany(m => repository.GetMeasurementResults(m.MEAS_SampleNr, m.MEAS_MeasurementNr)).ToList();

                if (list != null)
                    foreach (MRES_MeasurementResults row in list)
                    {
                        if (row.MRES_ResultNr == _type)
                            measresults.Add(new MeasurementResult() { SeqNr = row.MRES_MeasurementNr, Value = UnitCurrentTestResultPreset.Factor * row.MRES_Result * row.MRES_Correlation });
                    }

                axisXSeries.Header = string.Format("Measurement trends for sample Nr {0}, X-axis: sequence number", _sampleNr);
                // One interval per point, so an empty result list sets zero intervals.
                axisXSeries.DesiredIntervalsCount = measresults.Count;

                if (plotArea != null)
                {
                    ChartSeriesCollection seriesList = plotArea.Series;

                    if (seriesList != null)
                        foreach (ChartSeries seriesItem in seriesList)
                        {
                            // These strings must match the MeasurementResult property names, or
                            // the series show no points.
                            seriesItem.BindingPathX = "SeqNr";
                            seriesItem.BindingPathsY = new string[] { "Value" }; //"Bind only one value for one Series."

                            seriesItem.DataSource = measresults;
                        }
                }
            }
            catch (Exception err)
            {
                Utils.HandleException(err);
            }
            finally
            {
                chartBoxPlot.EndInit();
            }

        }


        private void ShowControlLimits(SPCParametersForStatistics spcparameters, ENControlLimitTypes limittype)
        {
            // Returns silently if a named chart element is missing, leaving the bands as they
            // were.
            if (splitArea1 == null) return;
            if (splitCenter1 == null) return;
            if (syncYSeries == null) return;

            // Both bands are hidden first and shown again only once finite limits are found below.
            splitArea1.Visibility = System.Windows.Visibility.Collapsed;
            splitCenter1.Visibility = System.Windows.Visibility.Collapsed;

            syncYSeries.LabelFormat = UnitCurrentTestResultPreset.GetAccurateLabelFormat();

            if (spcparameters != null)
            {
                if (spcparameters.ListSPCParametersForStatistics != null)
                {
                    // Takes the first entry that matches all three conditions; this control always
                    // passes AllMeasurementStatistics.
                    MeasurementResultStatisticalControlProperty val = spcparameters.ListSPCParametersForStatistics.Find
                        (ms => ms.PropertyName == "Avg" && ms.TestResultType == _resulttype && ms.PropertyStatisticsType == limittype);

                    if (val != null)
                    {
                        List<ChartSeriesData> listsince = val.ListChartSeriesData;
                        if (listsince != null)
                        {
                            ChartSeriesCollection seriesList = plotArea.Series;
                            if (seriesList != null)
                                foreach (ChartSeriesData listitem in listsince)
                                {
                                    // An entry applies only when its ChartName equals this chart's
                                    // name, and then only to the series with the same name.
                                    if (chartBoxPlot.Name == listitem.ChartName)
                                        foreach (ChartSeries seriesItem in seriesList)
                                        {
                                            if (seriesItem.Name == listitem.ChartSeriesName)
                                                seriesItem.IsVisible = listitem.ChartSeriesIsVisible;
                                        }


                                }

                        }

                        SPCParameters par = val.SPCParameters;
                        if (par != null)
                        {
                            // Unless MIN is negative infinity or MAX is positive infinity, the
                            // axis switches from automatic to a fixed range.
                            if (par.MIN != Double.NegativeInfinity && par.MAX != Double.PositiveInfinity)
                            {
                                syncYSeries.IsAutoSetRange = false;
                                // Limits are scaled like the plotted values: MIN 0.5, MAX 1.5 and
                                // Factor 1000 give a range of 500 to 1500.
                                syncYSeries.Range = new DoubleRange(par.MIN * UnitCurrentTestResultPreset.Factor, par.MAX * UnitCurrentTestResultPreset.Factor);

                                if (par.LCL != Double.NegativeInfinity && par.UCL != Double.PositiveInfinity)
                                {
                                    // The band starts at LCL and spans UCL − LCL: LCL 0.8, UCL 1.2
                                    // and Factor 1000 give start 800, width 400.
                                    splitArea1.Start = par.LCL * UnitCurrentTestResultPreset.Factor;
                                    splitArea1.Width = (par.UCL - par.LCL) * UnitCurrentTestResultPreset.Factor;

                                    splitCenter1.Start = par.AGL * UnitCurrentTestResultPreset.Factor;
                                    // The centre mark starts at AGL and is 1/400 of the Y range
                                    // wide: (1.5 − 0.5) × 1000 / 400 = 2.5, drawn as a thin strip.
                                    splitCenter1.Width = (par.MAX - par.MIN) * UnitCurrentTestResultPreset.Factor / 400;

                                    splitArea1.Visibility = System.Windows.Visibility.Visible;
                                    splitCenter1.Visibility = System.Windows.Visibility.Visible;
                                }




                            }
                        }
                    }
                }
            }

        }

        #endregion Do Work

        #region Handle Events

        private void Measurements_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            // Before Loaded, the sample number and type are not yet set, so reloading is skipped.
            if (this.IsLoaded)
                LoadGraph();
        }



        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            // The operator log is sent before the try block, so it is recorded even when saving
            // fails.
            Utils45.OperatorLogSend(this);

            try
            {
                // The report opens only when saving the image succeeds; the last argument is false
                // here and true in the edit handler.
                if (UtilsSyncfusion.SaveGraphForReport(this.chartBoxPlot))
                    GraphReport.Show(Window.GetWindow(this), machineParameters, WELRORA.CondorSigma.Resources.Trend_graph, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(this.chartBoxPlot))
                    GraphReport.Show(Window.GetWindow(this), machineParameters, WELRORA.CondorSigma.Resources.Trend_graph, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Saves the chart with null as the second argument.
                UtilsSyncfusion.SaveGraph(this.chartBoxPlot, null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion Handle Events

    }
}
