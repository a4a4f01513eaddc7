/*
 * Shows sample statistics in a two-area chart: the average in the first plot area and the standard
 * deviation in the second, with every series bound to one categorized statistics collection. On
 * Loaded it titles the axes, binds the series and applies control limits: a fixed Y range from
 * MIN/MAX, a band from LCL to UCL and a thin marker at AGL, all scaled by the current unit
 * preset's factor. On Unloaded it writes each series' visibility into the matching "Avg" entry of
 * the shared SPC parameter list, so a later control built with the same parameters can restore it.
 * Context-menu handlers edit the limits in a modal dialog and undo the edits on cancel. Buttons
 * save the chart image on white backgrounds or open it in a graph report for editing or printing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Syncfusion.Windows.Chart;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MeasurementResultStats;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlMultiGraph.xaml
    /// </summary>
    public partial class UserControlMultiGraph : UserControl
    {
        /// <summary>
        /// Shared SPC settings object; the menu handlers add edited entries to its list and
        /// RememberGraphSettings writes series visibility into it, so both kinds of change outlive
        /// this control.
        /// </summary>
        SPCParametersForStatistics _spcparameters;
        TestResultType _type;
        IMethod _method;
        /// <summary>
        /// Set to Sample by the constructor; GetControlType maps it to the limit kind used by the
        /// menu handlers.
        /// </summary>
        GraphDataType _datatype;
        MachineParameters machineParameters;
        User currentuser;
        ObservableCollection<GeneralStatisticsWithCategory> _stats;
        string _header;

        /// <summary>
        /// Leaves every field unset and attaches no Loaded or Unloaded handler, so a control built
        /// this way gets no data, labels or limits.
        /// </summary>
        public UserControlMultiGraph()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stores the inputs and defers all chart work to Loaded; the two handlers below use the
        /// captured parameters, not the fields.
        /// </summary>
        public UserControlMultiGraph(ObservableCollection<GeneralStatisticsWithCategory> stats, TestResultType type, IMethod method, SPCParametersForStatistics spcparameters, string header)
            : this()
        {
            machineParameters = App.MachineParameters;
            currentuser = machineParameters.CurrentUser;
            _spcparameters = spcparameters;
            _type = type;
            _datatype = GraphDataType.Sample;
            _method = method;
            _stats = stats;
            _header = header;
            // Loaded can fire again when the control re-enters the visual tree; each time it
            // rebinds the series and reapplies the stored limits.
            this.Loaded += (s, e) =>
            {
                try
                {
                    // Whether the report editor button shows is decided by a helper given the
                    // current user.
                    ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(machineParameters.CurrentUser);
                    // BeginInit is matched by EndInit in finally, so an exception while labeling
                    // or binding still ends the init batch.
                    chartMultigraph1.BeginInit();
                    // The title joins the test-result type text with the unit in brackets from the
                    // current preset, the same preset whose Factor scales the limits below.
                    syncYSeries1.Header = "x̅ of: " + TestResultUtils.TestResultType2a(type) + " " + UnitCurrentTestResultPreset.UnitInBrackets;
                    syncYSeries1.LabelFormat = UnitCurrentTestResultPreset.GetAccurateLabelFormat();

                    syncYSeries2.Header = "std.dev of: " + TestResultUtils.TestResultType2a(type) + " " + UnitCurrentTestResultPreset.UnitInBrackets;
                    syncYSeries2.LabelFormat = UnitCurrentTestResultPreset.GetAccurateLabelFormat();

                    SetLineGraph(stats);
                    // Always SampleStatistics here, matching the Sample value in _datatype, so the
                    // limits shown on load and the ones edited from the menu come from the same
                    // entries.
                    ShowControlLimits(spcparameters, ENControlLimitTypes.SampleStatistics);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    chartMultigraph1.EndInit();
                }
            };
            // Errors while saving visibility are logged and swallowed so unloading is not
            // interrupted.
            this.Unloaded += (s, e) =>
            {
                try
                {
                    RememberGraphSettings(spcparameters, ENControlLimitTypes.SampleStatistics);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }
        /// <summary>
        /// Hides all four bands first, so a property without an entry or with infinite limits shows
        /// no band instead of one left from an earlier call. Entries are matched by property name,
        /// this control's test-result type and the given limit kind.
        /// </summary>
        private void ShowControlLimits(SPCParametersForStatistics spcparameters, ENControlLimitTypes limittype)
        {
            splitArea1.Visibility = Visibility.Collapsed;
            splitCenter1.Visibility = Visibility.Collapsed;
            splitArea2.Visibility = Visibility.Collapsed;
            splitCenter2.Visibility = Visibility.Collapsed;

            // With no list nothing else changes; each axis keeps whatever range it already had.
            if (spcparameters.ListSPCParametersForStatistics != null)
            {
                // The Avg entry serves two purposes: its ListChartSeriesData restores series
                // visibility for both plot areas, and its limits drive the first area.
                MeasurementResultStatisticalControlProperty msr = spcparameters.ListSPCParametersForStatistics.Find(delegate(MeasurementResultStatisticalControlProperty ms) { return (ms.PropertyName == "Avg" && ms.TestResultType == _type && ms.PropertyStatisticsType == limittype); });
                if (msr != null)
                {
                    List<ChartSeriesData> chartdata = msr.ListChartSeriesData;
                    if (chartdata != null)
                    {
                        ChartSeriesCollection cscoll1 = plotArea1.Series;
                        foreach (ChartSeriesData csd in chartdata)
                        {
                            // Only records tagged with this chart's name apply; records for other
                            // charts in the same list are skipped.
                            if (this.chartMultigraph1.Name == csd.ChartName)
                            {
                                foreach (ChartSeries cs in cscoll1)
                                {
                                    if (cs.Name == csd.ChartSeriesName)
                                    {
                                        cs.IsVisible = csd.ChartSeriesIsVisible;
                                    }
                                }
                            }
                        }

                        // Same restore for the second area's series, still read from the Avg
                        // entry, where RememberGraphSettings stores both areas.
                        ChartSeriesCollection cscoll2 = plotArea2.Series;
                        foreach (ChartSeriesData csd in chartdata)
                        {
                            if (this.chartMultigraph1.Name == csd.ChartName)
                            {
                                foreach (ChartSeries cs in cscoll2)
                                {
                                    if (cs.Name == csd.ChartSeriesName)
                                    {
                                        cs.IsVisible = csd.ChartSeriesIsVisible;
                                    }
                                }
                            }
                        }

                    }

                    SPCParameters spcp = msr.SPCParameters;
                    // Infinity marks an unset bound, so both MIN and MAX must be finite before
                    // autoranging is turned off.
                    if (spcp != null && spcp.MIN != double.NegativeInfinity && spcp.MAX != double.PositiveInfinity)
                    {
                        syncYSeries1.IsAutoSetRange = false;
                        // Limits are kept in base units and scaled to display units: MIN 0.5 and
                        // MAX 1.5 with Factor 1000 give an axis from 500 to 1500.
                        syncYSeries1.Range = new DoubleRange(spcp.MIN * UnitCurrentTestResultPreset.Factor, spcp.MAX * UnitCurrentTestResultPreset.Factor);

                        // The band needs finite LCL and UCL as well; with only MIN and MAX set the
                        // axis range is fixed but no band appears.
                        if (spcp.LCL != double.NegativeInfinity && spcp.UCL != double.PositiveInfinity)
                        {
                            splitArea1.Start = spcp.LCL * UnitCurrentTestResultPreset.Factor;
                            // A split area takes a start and a width, not two ends: LCL 0.8 and
                            // UCL 1.2 with Factor 1000 give Start 800 and Width 400.
                            splitArea1.Width = (spcp.UCL - spcp.LCL) * UnitCurrentTestResultPreset.Factor;

                            splitCenter1.Start = spcp.AGL * UnitCurrentTestResultPreset.Factor;
                            // The marker is 1/400 of the axis span wide so it draws as a thin line
                            // starting at AGL; with MIN 0.5, MAX 1.5 and Factor 1000 that is 2.5
                            // units.
                            splitCenter1.Width = (spcp.MAX - spcp.MIN) * UnitCurrentTestResultPreset.Factor / 400.0d;

                            splitArea1.Visibility = Visibility.Visible;
                            splitCenter1.Visibility = Visibility.Visible;
                        }
                    }
                }

                // The StandardDev entry only sets the second axis range and band; its
                // ListChartSeriesData is not read here.
                MeasurementResultStatisticalControlProperty msrsdev = spcparameters.ListSPCParametersForStatistics.Find(delegate(MeasurementResultStatisticalControlProperty ms) { return (ms.PropertyName == "StandardDev" && ms.TestResultType == _type && ms.PropertyStatisticsType == limittype); });
                if (msrsdev != null)
                {
                    SPCParameters spcp = msrsdev.SPCParameters;
                    // Same finite checks and scaling as for the first area, applied to the second
                    // Y axis and its band and marker.
                    if (spcp != null && spcp.MIN != double.NegativeInfinity && spcp.MAX != double.PositiveInfinity)
                    {
                        syncYSeries2.IsAutoSetRange = false;
                        syncYSeries2.Range = new DoubleRange(spcp.MIN * UnitCurrentTestResultPreset.Factor, spcp.MAX * UnitCurrentTestResultPreset.Factor);

                        if (spcp.LCL != double.NegativeInfinity && spcp.UCL != double.PositiveInfinity)
                        {
                            splitArea2.Start = spcp.LCL * UnitCurrentTestResultPreset.Factor;
                            splitArea2.Width = (spcp.UCL - spcp.LCL) * UnitCurrentTestResultPreset.Factor;

                            splitCenter2.Start = spcp.AGL * UnitCurrentTestResultPreset.Factor;
                            splitCenter2.Width = (spcp.MAX - spcp.MIN) * UnitCurrentTestResultPreset.Factor / 400.0d;

                            splitArea2.Visibility = Visibility.Visible;
                            splitCenter2.Visibility = Visibility.Visible;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Writes the current IsVisible of every series in both plot areas into the Avg entry,
        /// creating its list if absent, so ShowControlLimits can restore it later. Nothing is saved
        /// if the list is null or holds no Avg entry for this type and limit kind.
        /// </summary>
        private void RememberGraphSettings(SPCParametersForStatistics spcparameters, ENControlLimitTypes limittype)
        {
            if (spcparameters.ListSPCParametersForStatistics != null)
            {
                MeasurementResultStatisticalControlProperty msr = spcparameters.ListSPCParametersForStatistics.Find(delegate(MeasurementResultStatisticalControlProperty ms) { return (ms.PropertyName == "Avg" && ms.TestResultType == _type && ms.PropertyStatisticsType == limittype); });
                if (msr != null)
                {
                    if (msr.ListChartSeriesData == null)
                    {
                        msr.ListChartSeriesData = new List<ChartSeriesData>();
                    }
                    ChartSeriesCollection cscoll1 = plotArea1.Series;
                    if (cscoll1 != null)
                    {
                        foreach (ChartSeries serie in cscoll1)
                        {
                            // Matching on chart name plus series name means a repeated save
                            // updates the existing record instead of adding a second one.
                            ChartSeriesData csd = msr.ListChartSeriesData.Find(delegate(ChartSeriesData e) { return (e.ChartName == chartMultigraph1.Name && e.ChartSeriesName == serie.Name); });
                            if (csd == null)
                            {
                                csd = new ChartSeriesData();
                                csd.ChartName = chartMultigraph1.Name;
                                csd.ChartSeriesName = serie.Name;
                                csd.ChartSeriesIsVisible = serie.IsVisible;
                                msr.ListChartSeriesData.Add(csd);
                            }
                            else
                            {
                                csd.ChartSeriesIsVisible = serie.IsVisible;
                            }
                        }
                    }

                    ChartSeriesCollection cscoll2 = plotArea2.Series;
                    if (cscoll2 != null)
                    {
                        foreach (ChartSeries serie in cscoll2)
                        {
                            // Second-area series are stored in the same Avg entry and list, keyed
                            // the same way.
                            ChartSeriesData csd = msr.ListChartSeriesData.Find(delegate(ChartSeriesData e) { return (e.ChartName == chartMultigraph1.Name && e.ChartSeriesName == serie.Name); });
                            if (csd == null)
                            {
                                csd = new ChartSeriesData();
                                csd.ChartName = chartMultigraph1.Name;
                                csd.ChartSeriesName = serie.Name;
                                csd.ChartSeriesIsVisible = serie.IsVisible;
                                msr.ListChartSeriesData.Add(csd);
                            }
                            else
                            {
                                csd.ChartSeriesIsVisible = serie.IsVisible;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the X axis title from the constructor's header, then binds; a binding error is
        /// reported here so the Loaded handler still goes on to show limits.
        /// </summary>
        private void SetLineGraph(ObservableCollection<GeneralStatisticsWithCategory> stats)
        {
            axisXSeries1.Header = this._header;
            try
            {
                InitializeSeries(stats);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Every series in the chart and in both plot areas gets the same collection as data source
        /// and takes its X value from Category; the Y binding paths are not set here.
        /// </summary>
        private void InitializeSeries(ObservableCollection<GeneralStatisticsWithCategory> stats)
        {
            foreach (ChartSeries serie in syncMultiGraph.Series)
            {
                serie.BindingPathX = "Category";
                serie.DataSource = stats;
            }
            foreach (ChartSeries serie in plotArea1.Series)
            {
                serie.BindingPathX = "Category";
                serie.DataSource = stats;
            }
            foreach (ChartSeries serie in plotArea2.Series)
            {
                serie.BindingPathX = "Category";
                serie.DataSource = stats;
            }
        }
        /// <summary>
        /// Any value other than Grading, Grouping or Sample falls to AllMeasurementStatistics; with
        /// _datatype set to Sample by the constructor this returns SampleStatistics.
        /// </summary>
        private ENControlLimitTypes GetControlType()
        {
            if (_datatype == GraphDataType.Grading)
            {
                return ENControlLimitTypes.GradingStatistics;
            }
            else if (_datatype == GraphDataType.Grouping)
            {
                return ENControlLimitTypes.GroupStatistics;
            }
            else if (_datatype == GraphDataType.Sample)
            {
                return ENControlLimitTypes.SampleStatistics;
            }
            else
            {
                return ENControlLimitTypes.AllMeasurementStatistics;
            }
        }
        /// <summary>
        /// Returns the stored entry for the property, this type and the limit kind; if none is
        /// stored it asks the parameters object for one, which need not be in the list yet, so the
        /// callers add it only after OK. Returns null when the list itself is null, and the callers
        /// then open no dialog.
        /// </summary>
        private MeasurementResultStatisticalControlProperty CheckSPCLimits(string propname, ENControlLimitTypes limittype)
        {
            MeasurementResultStatisticalControlProperty spcftlmr = null;
            if (this._spcparameters.ListSPCParametersForStatistics != null)
            {
                spcftlmr = _spcparameters.ListSPCParametersForStatistics.Find(delegate(MeasurementResultStatisticalControlProperty ms) { return (ms.PropertyName == propname && ms.TestResultType == _type && ms.PropertyStatisticsType == limittype); });
                if (spcftlmr != null)
                {
                    return spcftlmr;
                }
                else
                {
                    return this._spcparameters.GetSPCParametersforStatistics(propname, this._type, _method, limittype);
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Edits the Avg limits in a modal dialog. The SPCParameters are copied first because the
        /// dialog is handed the entry itself; on cancel the copy is put back, undoing any edits.
        /// </summary>
        private void menuitem_Area1SPC_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitem_Area1SPC_Click");
            try
            {
                ENControlLimitTypes limittype = GetControlType();

                MeasurementResultStatisticalControlProperty spcftlmr = CheckSPCLimits("Avg", limittype);

                if (spcftlmr != null)
                {
                    SPCParameters tempcopy = SPCParameters.CopySPCParameters(spcftlmr.SPCParameters);
                    WindowSPCControlLimits wcl = new WindowSPCControlLimits(Window.GetWindow(this), spcftlmr);
                    wcl.ShowDialog();
                    // OKPressed is read from the dialog class itself after ShowDialog returns, not
                    // from the wcl instance.
                    if (WindowSPCControlLimits.OKPressed)
                    {
                        // The Contains check keeps a stored entry from being added twice; only an
                        // entry built by GetSPCParametersforStatistics is added.
                        if (!_spcparameters.ListSPCParametersForStatistics.Contains(spcftlmr))
                        {
                            _spcparameters.ListSPCParametersForStatistics.Add(spcftlmr);
                        }
                        // Redraws with the same limit kind that was edited, so the changed range
                        // and band appear at once.
                        ShowControlLimits(_spcparameters, limittype);
                    }
                    else
                    {
                        spcftlmr.SPCParameters = tempcopy;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Same flow as the Avg handler, for the StandardDev entry that drives the second area.
        /// </summary>
        private void menuitem_Area2SPC_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "menuitem_Area2SPC_Click");
            try
            {
                ENControlLimitTypes limittype = GetControlType();

                MeasurementResultStatisticalControlProperty spcftlmr = CheckSPCLimits("StandardDev", limittype);

                if (spcftlmr != null)
                {
                    SPCParameters tempcopy = SPCParameters.CopySPCParameters(spcftlmr.SPCParameters);
                    WindowSPCControlLimits wcl = new WindowSPCControlLimits(Window.GetWindow(this), spcftlmr);
                    wcl.ShowDialog();
                    if (WindowSPCControlLimits.OKPressed)
                    {
                        if (!_spcparameters.ListSPCParametersForStatistics.Contains(spcftlmr))
                        {
                            _spcparameters.ListSPCParametersForStatistics.Add(spcftlmr);
                        }
                        ShowControlLimits(_spcparameters, limittype);
                    }
                    else
                    {
                        spcftlmr.SPCParameters = tempcopy;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Paints every chart area white for the saved image, then restores the old backgrounds in
        /// finally, even when saving fails.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSave_Click");

            // to print in white background
            List<Brush> savedBackgrounds = new List<Brush>();
            ChartAreasCollection acoll = syncMultiGraph.Areas;

            try
            {
                // to print in white background
                foreach (ChartArea ca in acoll)
                {
                    savedBackgrounds.Add(ca.Background);
                    ca.Background = Brushes.White;
                }
                UtilsSyncfusion.SaveGraph(chartMultigraph1, null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // Backgrounds are restored by position, so savedBackgrounds must hold one brush per area in
                // the same order as acoll.
                foreach (ChartArea ca in acoll)
                {
                    int index = acoll.IndexOf(ca);
                    ca.Background = savedBackgrounds[index];
                }
            }
        }
        /// <summary>
        /// Opens the report only if the chart image was saved for it; the edit button passes true
        /// and the print button passes false.
        /// </summary>
        private void ShowGraphReport(bool editmode)
        {
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(chartMultigraph1))
                {
                    GraphReport.Show(Window.GetWindow(this), machineParameters, WELRORA.CondorSigma.Resources.Trend_graph, editmode);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonEdit_Click");
            // Edit mode opens the report in its editor.
            ShowGraphReport(true);
        }
        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonPrint_Click");
            ShowGraphReport(false);
        }
    }
}
