/*
 * Shows a statistics object's histogram as a bar chart with one custom x-axis label per bin, and
 * redraws it when the source statistics signal a change. One constructor takes a GeneralStatistics
 * directly and redraws when it raises "HistogramRebuildToggle". The other takes a
 * TestResultTypeStatistic and uses samp_osta, rcod_osta or group_osta, chosen by GraphDataType,
 * redrawing when that property is replaced. In both paths the handler is attached on Loaded and
 * detached on Unloaded. Buttons save the chart, or pass it to a report window for printing or
 * editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using WELRORA.Statistics;
using System.Collections.Generic;
using WELRORA.UtilsManaged;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged45;
using WELRORA.ReportGeneratorUtilsStimulsoft;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlHistogram.xaml
    /// </summary>
    public partial class UserControlHistogram : UserControl
    {
        /// <summary>
        /// Set in the parameterless constructor, which both other constructors chain to, so it is
        /// available before any Loaded handler runs.
        /// </summary>
        private MachineParameters machineParameters;
        /// <summary>
        /// Only the TestResultTypeStatistic constructor sets this; it stays null when the control
        /// is built from a GeneralStatistics.
        /// </summary>
        private TestResultTypeStatistic _testresulttypestatistic;
        /// <summary>
        /// The statistics currently drawn; in the TestResultTypeStatistic path it is picked on
        /// Loaded and swapped when the matching property of the container changes.
        /// </summary>
        private GeneralStatistics _stats;
        /// <summary>
        /// Only the second constructor changes this; it picks which statistics object is shown and
        /// which property name _teststats_PropertyChanged reacts to.
        /// </summary>
        private GraphDataType _datatype = GraphDataType.Measurement;

        public UserControlHistogram()
        {
            InitializeComponent();
            this.machineParameters = App.MachineParameters;
        }

        /// <summary>
        /// Drawing and subscribing happen on every Loaded, so a control that is removed and
        /// re-added to the visual tree subscribes again after Unloaded has detached the handler.
        /// </summary>
        public UserControlHistogram(GeneralStatistics stats, TestResultType type)
            : this()
        {
            _stats = stats;
            this.Loaded += delegate(object sender, RoutedEventArgs e)
            {
                try
                {
                    IMethod usemethod = machineParameters.CurrentlySelectedMethod;
                    // The edit button's visibility comes straight from the current user's
                    // report-editor permission.
                    ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(machineParameters.CurrentUser);

                    // The header joins the histogram resource text, the axis resource placed into
                    // " X-{0}: ", the test result type name and the unit in brackets.
                    this.axisX.Header = WELRORA.CondorSigma.Resources.Histogram_of_all_measurements +
                                        string.Format(" X-{0}: ", WELRORA.CondorSigma.Resources.axis) + " " +
                                        TestResultUtils.TestResultType2a(type) + " " +
                                        UnitCurrentTestResultPreset.UnitInBrackets;
                    this.axisY.Header = WELRORA.CondorSigma.Resources.Frequency;

                    // Removing before adding leaves exactly one subscription even if Loaded fires
                    // more than once; removing a handler that is not attached has no effect.
                    _stats.PropertyChanged -= _stats_PropertyChanged;
                    LoadHistogram(_stats);
                    _stats.PropertyChanged += _stats_PropertyChanged;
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
                    _stats.PropertyChanged -= _stats_PropertyChanged;
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };
        }

        /// <summary>
        /// groupName appears only in the Grouping header; teststat is kept so later replacements of
        /// its statistics can be picked up.
        /// </summary>
        public UserControlHistogram(TestResultTypeStatistic teststat, TestResultType type, GraphDataType datatype, string groupName)
            : this()
        {
            _testresulttypestatistic = teststat;
            _datatype = datatype;
            this.Loaded += delegate(object sender, RoutedEventArgs e)
            {
                try
                {
                    IMethod usemethod = machineParameters.CurrentlySelectedMethod;
                    ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(machineParameters.CurrentUser);

                    // If _datatype matches none of the three branches, _stats keeps its previous
                    // value (null on first load) and LoadHistogram draws nothing.
                    string rightHeaderPart = "";
                    if (_datatype == GraphDataType.Measurement)
                    {
                        _stats = teststat.samp_osta;
                        rightHeaderPart = WELRORA.CondorSigma.Resources.Histogram_of_samples + string.Format(" x̅. X-{0}: ", WELRORA.CondorSigma.Resources.axis);
                    }
                    else if (_datatype == GraphDataType.Grading)
                    {
                        _stats = teststat.rcod_osta;
                        rightHeaderPart = WELRORA.CondorSigma.Resources.Histogram_of_gradings + string.Format(" x̅. X-{0}: ", WELRORA.CondorSigma.Resources.axis);
                    }
                    else if (_datatype == GraphDataType.Grouping)
                    {
                        _stats = teststat.group_osta;
                        rightHeaderPart = WELRORA.CondorSigma.Resources.Histogram_of + " " + groupName + string.Format(" x̅. X-{0}: ", WELRORA.CondorSigma.Resources.axis);
                    }
                    // The subscription is on the container rather than on _stats, so replacing
                    // samp_osta, rcod_osta or group_osta is noticed; _stats_PropertyChanged is not
                    // attached in this path.
                    _testresulttypestatistic.PropertyChanged -= _teststats_PropertyChanged;
                    LoadHistogram(_stats);
                    _testresulttypestatistic.PropertyChanged += _teststats_PropertyChanged;

                    this.axisX.Header = rightHeaderPart +
                                        TestResultUtils.TestResultType2a(type) + " " +
                                        UnitCurrentTestResultPreset.UnitInBrackets;
                    this.axisY.Header = WELRORA.CondorSigma.Resources.Frequency;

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
                    _testresulttypestatistic.PropertyChanged -= _teststats_PropertyChanged;
                    // _stats can still be null here when no branch matched on Loaded.
                    if (_stats != null)
                        _stats.PropertyChanged -= _stats_PropertyChanged;
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };
        }

        /// <summary>
        /// Draws nothing and leaves the chart as it was when stats is null or N is 0. Zero spacing
        /// makes the bars touch, and the indexed series places bins at 0, 1, 2 and so on, with one
        /// tick per index from the interval of 1.
        /// </summary>
        public void LoadHistogram(GeneralStatistics stats)
        {
            if (stats != null && stats.N > 0)
            {
                // BeginInit/EndInit batch the changes into one redraw; EndInit is in finally so
                // the pair stays matched even when an exception is handled.
                histArea.BeginInit();
                try
                {
                    Syncfusion.Windows.Chart.ChartType.SetSpacing(this.histArea, 0.0);
                    this.barhistoSeries.IsIndexed = true;
                    this.axisX.Interval = 1.0;
                    this.axisX.LabelsMode = Syncfusion.Windows.Chart.ChartAxisLabelsMode.Custom;

                    // The old data is detached first, so the chart stays empty if Histogram
                    // returns null.
                    this.barhistoSeries.DataSource = null;

                    // Each bin bound is turned into text through this converter using the current
                    // user's culture.
                    FormatterNoFactorCurrentTestresultUserPreference conv = new FormatterNoFactorCurrentTestresultUserPreference();
                    List<HistogramData> hist = stats.Histogram;
                    if (hist != null)
                    {
                        var axisToClear = histArea.PrimaryAxis;
                        if (axisToClear != null && axisToClear.CustomLabels != null)
                        {
                            axisToClear.CustomLabels.Clear();
                        }
                        foreach (HistogramData h in hist)
                        {
                            Syncfusion.Windows.Chart.ChartAxisLabel label1 = new Syncfusion.Windows.Chart.ChartAxisLabel();
                            // The label sits at the bin's list index, matching the indexed bar
                            // positions; for example, the third bin gets position 2.0.
                            label1.Position = (double)stats.Histogram.IndexOf(h);
                            // Start and End are joined with " - ", so a bin from 1.2 to 1.4 reads
                            // as the two formatted numbers with a dash between them.
                            label1.Content = conv.Convert(h.Start, typeof(string), null, machineParameters.CurrentUser.Culture) + " - " + conv.Convert(h.End, typeof(string), null, machineParameters.CurrentUser.Culture);
                            var primaryaxis = histArea.PrimaryAxis;
                            if (primaryaxis != null)
                            {
                                var customlabels = primaryaxis.CustomLabels;
                                if (customlabels != null)
                                {
                                    // Labels from an earlier load are cleared before this loop,
                                    // so only the current bins are labelled.
                                    customlabels.Add(label1);
                                }
                            }
                        }
                        // With IsIndexed set, the bars are placed by index rather than by Start,
                        // and the custom labels supply the range text.
                        barhistoSeries.BindingPathX = "Start";
                        barhistoSeries.DataSource = hist;
                    }
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
                finally
                {
                    histArea.EndInit();
                }
            }
        }

        /// <summary>
        /// Only "HistogramRebuildToggle" triggers a redraw of the current _stats; every other
        /// property change is ignored.
        /// </summary>
        private void _stats_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "HistogramRebuildToggle")
                {
                    LoadHistogram(_stats);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Redraws only when the property that matches _datatype is replaced with a non-null value;
        /// if it is set to null, the old histogram stays on screen.
        /// </summary>
        private void _teststats_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (_datatype == GraphDataType.Measurement && e.PropertyName == "samp_osta" && _testresulttypestatistic.samp_osta != null)
                {
                    _stats = _testresulttypestatistic.samp_osta;
                    LoadHistogram(_stats);
                }
                else if (_datatype == GraphDataType.Grading && e.PropertyName == "rcod_osta" && _testresulttypestatistic.rcod_osta != null)
                {
                    _stats = _testresulttypestatistic.rcod_osta;
                    LoadHistogram(_stats);
                }
                else if (_datatype == GraphDataType.Grouping && e.PropertyName == "group_osta" && _testresulttypestatistic.group_osta != null)
                {
                    _stats = _testresulttypestatistic.group_osta;
                    LoadHistogram(_stats);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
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
                UtilsSyncfusion.SaveGraph(histoGram, null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The report opens only if SaveGraphForReport returns true; the last argument is false
        /// here and true in ButtonEdit_Click, which is the only difference between the two
        /// handlers.
        /// </summary>
        private void ButtonPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonPrint_Click");
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(histoGram))
                {
                    GraphReport.Show(Window.GetWindow(this), machineParameters, WELRORA.CondorSigma.Resources.Histogram, false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The button is visible only when IsReportEditorAllowed permits it for the current user,
        /// which is set on Loaded.
        /// </summary>
        private void ButtonEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonEdit_Click");
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(histoGram))
                {
                    GraphReport.Show(Window.GetWindow(this), machineParameters, WELRORA.CondorSigma.Resources.Histogram, true);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
