/*
 * Plots a collection of per-category statistics as chart series against their Category, and draws
 * an SPC control band and centre line from matching SPC parameters. On Loaded it binds every
 * series to a filtered view, then applies the stored series visibility, a fixed y range and the
 * limits. On Unloaded it writes the current series visibility back into the same SPC parameters,
 * so the next control built with them shows the same series. Double-clicking opens a larger copy
 * in its own window, and buttons save, print or edit the chart.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using WELRORA.Statistics;
using Syncfusion.Windows.Chart;
using System.Collections.Generic;
using WELRORA.UtilsManaged;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged45;
using System.Linq;
using WELRORA.MeasurementResultStats;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlLineGraph.xaml
    /// </summary>
    public partial class UserControlLineGraph : UserControl
    {
        /// <summary>
        /// Together with limit type and "Avg", this selects the SPC parameter entry used for limits
        /// and visibility.
        /// </summary>
        private TestResultType _type;
        /// <summary>
        /// Kept so the enlarged copy opened on double-click gets the same axis header.
        /// </summary>
        private string _header;
        public UserControlLineGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// allowdoubleclick is passed as false to the enlarged copy, so double-clicking inside it
        /// does not open further windows.
        /// </summary>
        public UserControlLineGraph(ObservableCollection<GeneralStatisticsWithCategory> stats, TestResultType type, SPCParametersForStatistics spcparameters, string header, bool allowdoubleclick)
            : this()
        {
            _type = type;
            _header = header;
            this.Loaded += delegate(object sender, RoutedEventArgs e)
            {
                try
                {
                    ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(App.MachineParameters.CurrentUser);
                    this.syncYSeries.Header = TestResultUtils.TestResultType2a(type) + " " + UnitCurrentTestResultPreset.UnitInBrackets;
                    // Data is bound before ShowControlLimits, which then sets series visibility
                    // and the y range on the populated chart.
                    SetLineGraph(header, stats);
                    ShowControlLimits(spcparameters, ENControlLimitTypes.AllMeasurementStatistics);
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };

            this.Unloaded += delegate(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Visibility is stored on unload, so changes the user made while the chart was
                    // shown carry over to the next control created with this spcparameters.
                    RememberGraphSettings(spcparameters, ENControlLimitTypes.AllMeasurementStatistics);
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };

            this.chartBoxPlot.MouseDoubleClick += delegate(object sender, MouseButtonEventArgs e)
            {
                try
                {
                    if (allowdoubleclick)
                    {
                        // The copy shares the same stats and spcparameters objects, so its own
                        // Unloaded also writes visibility into the same list.
                        WindowLargeGraph wg = new WindowLargeGraph(new UserControlLineGraph(stats, type, spcparameters, _header, false));
                        wg.Owner = Window.GetWindow(this);
                        wg.ShowInTaskbar = true;
                        wg.Show();
                    }
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };
        }

        /// <summary>
        /// The band and centre line are hidden first and shown again only when all limits are
        /// finite, so a missing or partial parameter set leaves them hidden. The entry is the first
        /// one whose PropertyName is "Avg" and whose type and limit type match.
        /// </summary>
        private void ShowControlLimits(SPCParametersForStatistics spcparameters, ENControlLimitTypes limittype)
        {
            this.splitArea1.Visibility = Visibility.Hidden;
            this.splitCenter1.Visibility = Visibility.Hidden;
            this.syncYSeries.LabelFormat = UnitCurrentTestResultPreset.GetAccurateLabelFormat();

            if (spcparameters != null && spcparameters.ListSPCParametersForStatistics != null)
            {
                MeasurementResultStatisticalControlProperty found = spcparameters.ListSPCParametersForStatistics.Find(ms => ms.PropertyName == "Avg"
                                                                                        && ms.TestResultType == _type
                                                                                        && ms.PropertyStatisticsType == limittype);
                if (found != null)
                {
                    // näkymät 
                    var datas = found.ListChartSeriesData;
                    if (datas != null)
                    {
                        var series = plotArea.Series;
                        if (series != null)
                        {
                            // Only entries whose ChartName equals this chart's name are applied;
                            // series without a stored entry keep their XAML visibility.
                            foreach (ChartSeriesData chartdata in datas)
                            {
                                if (this.chartBoxPlot.Name == chartdata.ChartName)
                                {
                                    foreach (var serie in series)
                                    {
                                        if (serie.Name == chartdata.ChartSeriesName)
                                        {
                                            serie.IsVisible = chartdata.ChartSeriesIsVisible;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // parametrit
                    var spc = found.SPCParameters;
                    // The y range is fixed only when MIN and MAX are both finite; otherwise
                    // auto-ranging stays on and no band is drawn. Stored values are multiplied by
                    // Factor to match the displayed unit: MIN 10, MAX 20 and Factor 1000 give a
                    // range of 10000 to 20000.
                    if (spc != null && spc.MIN != double.NegativeInfinity && spc.MAX != double.PositiveInfinity)
                    {
                        this.syncYSeries.IsAutoSetRange = false;
                        this.syncYSeries.Range = new DoubleRange((double)spc.MIN * UnitCurrentTestResultPreset.Factor, (double)spc.MAX * UnitCurrentTestResultPreset.Factor);
                        if (spc.LCL != double.NegativeInfinity && spc.UCL != double.PositiveInfinity)
                        {
                            // The band spans LCL to UCL; LCL 12 and UCL 18 with Factor 1 start at
                            // 12 with width 6.
                            this.splitArea1.Start = (spc.LCL * UnitCurrentTestResultPreset.Factor);
                            this.splitArea1.Width = (spc.UCL - spc.LCL) * UnitCurrentTestResultPreset.Factor;
                            // The centre line is a thin band starting at AGL and 1/400 of the
                            // MIN–MAX span wide; MIN 10, MAX 20 and Factor 1 give width 0.025.
                            this.splitCenter1.Start = spc.AGL * UnitCurrentTestResultPreset.Factor;
                            this.splitCenter1.Width = (spc.MAX - spc.MIN) * UnitCurrentTestResultPreset.Factor / 400;
                            this.splitArea1.Visibility = Visibility.Visible;
                            this.splitCenter1.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Updates or adds one ChartSeriesData per series, keyed by chart name and series name; if
        /// no matching "Avg" entry exists, nothing is stored and no entry is created.
        /// </summary>
        private void RememberGraphSettings(SPCParametersForStatistics spcparameters, ENControlLimitTypes limittype)
        {
            if (spcparameters != null && spcparameters.ListSPCParametersForStatistics != null)
            {
                // lisätään parametrit
                MeasurementResultStatisticalControlProperty found = spcparameters.ListSPCParametersForStatistics.Find(ms => ms.PropertyName == "Avg"
                                                                                        && ms.TestResultType == _type
                                                                                        && ms.PropertyStatisticsType == limittype);
                if (found != null)
                {
                    if (found.ListChartSeriesData == null)
                    {
                        found.ListChartSeriesData = new List<ChartSeriesData>();
                    }

                    var series = plotArea.Series;
                    if (series != null)
                    {
                        foreach (var serie in series)
                        {
                            ChartSeriesData found2 = found.ListChartSeriesData.Find(e => e.ChartName == this.chartBoxPlot.Name
                                                                                            && e.ChartSeriesName == serie.Name);
                            if (found2 == null)
                            {
                                found2 = new ChartSeriesData() { ChartName = this.chartBoxPlot.Name, ChartSeriesName = serie.Name, ChartSeriesIsVisible = serie.IsVisible };
                                found.ListChartSeriesData.Add(found2);
                            }
                            else
                            {
                                found2.ChartSeriesIsVisible = serie.IsVisible;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The interval count passed on is the full collection count, including items the filter
        /// later hides.
        /// </summary>
        private void SetLineGraph(string pathx, ObservableCollection<GeneralStatisticsWithCategory> stats)
        {
            this.RenderChartBoxPlot(stats, stats.Count, _header);
        }

        private void RenderChartBoxPlot(ObservableCollection<GeneralStatisticsWithCategory> stats, int count, string headerText)
        {
            chartBoxPlot.BeginInit();
            try
            {
                this.axisXSeries.Header = headerText;
                axisXSeries.DesiredIntervalsCount = count;
                // Categories where N − D is 0 are hidden; for example, N 5 and D 5 is dropped.
                // Items that are not GeneralStatisticsWithCategory keep FilterEventArgs' default
                // acceptance of true.
                CollectionViewSource cvs = new CollectionViewSource();
                cvs.Source = stats;
                cvs.Filter += delegate(object s, FilterEventArgs e)
                {
                    GeneralStatisticsWithCategory geneStat = e.Item as GeneralStatisticsWithCategory;
                    if (geneStat != null)
                    {
                        if (geneStat.N - geneStat.D == 0)
                        {
                            e.Accepted = false;
                            return;
                        }
                        else
                        {
                            e.Accepted = true;
                        }
                    }
                };
                if (plotArea != null)
                {
                    var series = plotArea.Series;
                    if (series != null)
                    {
                        foreach (Syncfusion.Windows.Chart.ChartSeries plot in series)
                        {
                            // Every series shares one filtered view, so they all show the same
                            // categories on X.
                            plot.DataSource = cvs.View;
                            plot.BindingPathX = "Category";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
            finally
            {
                // EndInit is in finally so it always pairs with BeginInit, even after a handled
                // exception.
                chartBoxPlot.EndInit();
            }
        }

        /// <summary>
        /// The operator action is logged before the try, so it is recorded even if saving fails.
        /// </summary>
        private void ButtonSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSave_Click");
            try
            {
                UtilsSyncfusion.SaveGraph(chartBoxPlot, null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The trend report opens only if SaveGraphForReport returns true; false as the last
        /// argument is what separates this from ButtonEdit_Click.
        /// </summary>
        private void ButtonPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonPrint_Click");
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(chartBoxPlot))
                {
                    GraphReport.Show(Window.GetWindow(this), App.MachineParameters, WELRORA.CondorSigma.Resources.Trend_graph, false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Reached only when ButtonEdit is visible, which Loaded sets from the user's report-editor
        /// permission.
        /// </summary>
        private void ButtonEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonEdit_Click");
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(chartBoxPlot))
                {
                    GraphReport.Show(Window.GetWindow(this), App.MachineParameters, WELRORA.CondorSigma.Resources.Trend_graph, true);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
