/*
 * Shows statistics for one test result type in one of six views, picked with toggle buttons. Each
 * view clears groupGraphView, looks up the TestResultTypeStatistic for the current _resulttype and
 * builds fresh controls from it. The constructor stores the inputs, selects the result type in the
 * combo box and applies the user's display units. The Loaded handler then fetches the result codes
 * and draws view 1. Picking another type in the combo box changes _resulttype and the units, then
 * rebuilds every view whose button is checked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.ObjectModel;

using WELRORA.SPCDatabase;
using WELRORA.Statistics;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using WELRORA.MeasurementResultStats;
using WELRORA.DatabaseFunctionality.TesterRepository;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowTrendGraph.xaml
    /// </summary>
    public partial class WindowTrendGraph : Window
    {
        /// <summary>
        /// The result type on display. The constructor can replace it with the first definition,
        /// and the combo handler can change it. Every view converts it to a byte to find its
        /// statistic.
        /// </summary>
        private TestResultType _resulttype;

        private MachineParameters machineParameters;
        private ITesterRepository repository;
        private SPCParametersForStatistics _spcparameters;
        private MeasurementResultStatistics _measresultstatistics;
        private IMethod _methodsetting;
        /// <summary>
        /// Static, so all windows of this class share one collection. Each window's Loaded handler
        /// replaces it, and it becomes null when the repository returns null.
        /// </summary>
        public static ObservableCollection<RCOD_Resultcodes> resultcodes = null;

        public WindowTrendGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The constructor reads measresultstatistics.GroupStatistics and
        /// methodsetting.TestResultDefinitions right away, so both must be non-null. spcparameters
        /// may be null, because view 6 creates it when needed.
        /// </summary>
        public WindowTrendGraph(MeasurementResultStatistics measresultstatistics, IMethod methodsetting, SPCParametersForStatistics spcparameters,
            TestResultType resulttype)
            : this()
        {
            _measresultstatistics = measresultstatistics;
            _methodsetting = methodsetting;
            _resulttype = resulttype;
            _spcparameters = spcparameters;

            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;

            // The group view button shows only for grouped statistics. Hidden keeps its place in
            // the layout, so the other buttons do not shift.
            if (_measresultstatistics.GroupStatistics) ButtonShowView05.Visibility = Visibility.Visible;
            else ButtonShowView05.Visibility = Visibility.Hidden;

            // read testreulttypes that are in use for the current part type
            var commondata = methodsetting.TestResultDefinitions;

            if (commondata != null)
            {
                // Set datasource
                comboResultTypes.DataContext = commondata;

                // Set current selected testresult
                var testresultdefinition = commondata.Find(r => r.TestResultType == _resulttype);
                // If the method does not define the requested type, the first definition takes its
                // place. _resulttype changes with it, so the combo box, the units and every view
                // stay on the same type.
                if (testresultdefinition == null)
                {
                    testresultdefinition = commondata.ElementAt(0);
                    _resulttype = testresultdefinition.TestResultType;
                }

                if (testresultdefinition != null)
                {
                    // If setting the index raises SelectionChanged, the handler ignores it because
                    // the combo box is not loaded yet. Loading then draws the first view.
                    comboResultTypes.SelectedIndex = commondata.IndexOf(testresultdefinition);

                    // set display units
                    var user = machineParameters.CurrentUser;
                    if (user != null)
                    {
                        TestResultUnitSettings.SetUserUnitforTestResult(user, _resulttype);
                    }
                }
            }

            // Result codes are fetched before view 1 is drawn. An exception from either step goes
            // to Utils.HandleException, and the window stays open.
            this.Loaded += (s, e) =>
            {
                Utils45.OperatorLogSend(this);

                try
                {
                    // Get result codes
                    var list = repository.GetAllResultcodes();
                    resultcodes = (list == null) ? null : new ObservableCollection<RCOD_Resultcodes>(list);

                    // View 1 is drawn directly, not through ButtonShowView01.Checked. It appears
                    // even if no button is checked.
                    LoadGraphView01();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };

            // Checked fires only when a button becomes checked, so clicking a button that is
            // already checked does not rebuild its view.
            ButtonShowView01.Checked += (s, e) => { LoadGraphView01(); };
            ButtonShowView02.Checked += (s, e) => { LoadGraphView02(); };
            ButtonShowView03.Checked += (s, e) => { LoadGraphView03(); };
            ButtonShowView04.Checked += (s, e) => { LoadGraphView04(); };
            ButtonShowView05.Checked += (s, e) => { LoadGraphView05(); };
            ButtonShowView06.Checked += (s, e) => { LoadGraphView06(); };

            this.Unloaded += (s, e) => { Utils45.OperatorLogSend(this); };
        }

        /// <summary>
        /// Three rows with default star heights split the space equally. The histogram spans rows 0
        /// and 1, which gives it two thirds of the height, and the general statistics fill row 2.
        /// The grid is always assigned, so missing statistics leave an empty grid in place of the
        /// old view.
        /// </summary>
        private void LoadGraphView01()
        {
            groupGraphView.Content = null;
            Grid maingrid = new Grid();
            RowDefinition row1 = new RowDefinition();
            RowDefinition row2 = new RowDefinition();
            RowDefinition row3 = new RowDefinition();
            maingrid.RowDefinitions.Add(row1);
            maingrid.RowDefinitions.Add(row2);
            maingrid.RowDefinitions.Add(row3);


            if (_measresultstatistics != null && _measresultstatistics.result_stats != null)
            {
                //  Histogram of all measurements
                byte testresult = Convert.ToByte(_resulttype);
                Trace.WriteLine("Result nr : " + testresult);
                TestResultTypeStatistic testresultstatistic = _measresultstatistics.GetTestResultTypeStatistic(testresult);
                if (testresultstatistic != null)
                {
                    Trace.WriteLine("load grid");
                    // Add histograph with all results
                    UserControlHistogram histGraph = new UserControlHistogram(testresultstatistic.all_result_stats, _resulttype);
                    maingrid.Children.Add((UserControlHistogram)histGraph);
                    Grid.SetRow((UserControlHistogram)histGraph, 0);
                    Grid.SetRowSpan((UserControlHistogram)histGraph, 2);
                    // Add general statistics data with all results
                    UserControlGeneralStatistics datagrid = new UserControlGeneralStatistics(testresultstatistic.all_result_stats, _resulttype);
                    maingrid.Children.Add((UserControlGeneralStatistics)datagrid);
                    Grid.SetRow((UserControlGeneralStatistics)datagrid, 2);
                }
            }

            groupGraphView.Content = maingrid;
        }

        /// <summary>
        /// Stacks up to three tables: sample, group and grading statistics. A row is added only for
        /// a table that has data, and DataGridNr counts the tables placed so far, so the tables
        /// fill consecutive rows. For example, with no sample data, the group table goes to row 0
        /// and the grading table to row 1.
        /// </summary>
        private void LoadGraphView02()
        {
            groupGraphView.Content = null;
            if (_measresultstatistics != null)
            {
                Grid maingrid = new Grid();
                RowDefinition row1 = new RowDefinition();
                RowDefinition row2 = new RowDefinition();
                RowDefinition row3 = new RowDefinition();

                try
                {
                    byte testresult = Convert.ToByte(_resulttype);

                    TestResultTypeStatistic testresultstatistic = _measresultstatistics.GetTestResultTypeStatistic(testresult);
                    if (testresultstatistic != null)
                    {
                        // The next free row index. It increases after each table is placed.
                        int DataGridNr = 0;
                        ObservableCollection<GeneralStatisticsWithCategory> statswithcat;

                        // Add datagrid for sample statistic
                        statswithcat = testresultstatistic.samp_stats;
                        if (statswithcat != null && statswithcat.Count > 0)
                        {
                            UserControlDataGridStatistics datagrid
                                = new UserControlDataGridStatistics(statswithcat, null, null, _resulttype, WELRORA.CondorSigma.Resources.F2_Sample_statistics_for, WELRORA.CondorSigma.Resources.Sample_nr, false);

                            maingrid.RowDefinitions.Add(row1);
                            maingrid.Children.Add((UserControlDataGridStatistics)datagrid);
                            Grid.SetRow((UserControlDataGridStatistics)datagrid, DataGridNr++);
                        }
                        // Add datagrid for group statistic
                        statswithcat = testresultstatistic.group_stats;
                        if (statswithcat != null && statswithcat.Count > 0)
                        {
                            UserControlDataGridStatistics datagrid
                                = new UserControlDataGridStatistics(statswithcat, null, null, _resulttype, WELRORA.CondorSigma.Resources.F2_Group_statistics_for, _measresultstatistics.GroupName, false);

                            maingrid.RowDefinitions.Add(row2);
                            maingrid.Children.Add((UserControlDataGridStatistics)datagrid);
                            Grid.SetRow((UserControlDataGridStatistics)datagrid, DataGridNr++);
                        }
                        // Addgrading result statistics
                        statswithcat = testresultstatistic.rcod_stats;
                        if (statswithcat != null && statswithcat.Count > 0)
                        {
                            UserControlDataGridStatistics datagrid
                                = new UserControlDataGridStatistics(statswithcat, null, null, _resulttype, WELRORA.CondorSigma.Resources.F2_Grading_statistics_for, WELRORA.CondorSigma.Resources.Grading, false);

                            maingrid.RowDefinitions.Add(row3);
                            maingrid.Children.Add((UserControlDataGridStatistics)datagrid);
                            // No increment is needed, since grading is always the last table.
                            Grid.SetRow((UserControlDataGridStatistics)datagrid, DataGridNr);
                        }

                        // This is assigned only when the statistic exists. Otherwise the content
                        // cleared at the start stays null.
                        groupGraphView.Content = maingrid;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Shows a sample line graph from samp_stats above a sample histogram. The histogram is
        /// built from the whole TestResultTypeStatistic, but only when samp_osta has at least one
        /// value. Rows are packed in the same way as view 2, so one present part takes row 0.
        /// </summary>
        private void LoadGraphView03()
        {
            groupGraphView.Content = null;
            Grid maingrid = new Grid();
            RowDefinition row1 = new RowDefinition();
            RowDefinition row2 = new RowDefinition();

            if (_measresultstatistics != null)
            {
                byte testresult = Convert.ToByte(_resulttype);
                TestResultTypeStatistic testresultstatistic = _measresultstatistics.GetTestResultTypeStatistic(testresult);
                if (testresultstatistic != null)
                {
                    ObservableCollection<GeneralStatisticsWithCategory> statswithcat = testresultstatistic.samp_stats;
                    StatisticsOverStatistics statoversta = testresultstatistic.samp_osta;

                    int DataGridNr = 0;
                    if (statswithcat != null && statswithcat.Count > 0)
                    {
                        // Add UserControLineGraph for sample statistic
                        UserControlLineGraph linegraph
                            = new UserControlLineGraph(statswithcat, _resulttype, null, WELRORA.CondorSigma.Resources.Sample_nr, true);

                        maingrid.RowDefinitions.Add(row1);
                        maingrid.Children.Add((UserControlLineGraph)linegraph);
                        Grid.SetRow((UserControlLineGraph)linegraph, DataGridNr++);
                    }
                    // N counts the values in the summary. A summary with N of 0 gets no histogram
                    // row.
                    if (statoversta != null && statoversta.N > 0)
                    {
                        // Add UserControlHistogram for sample statistic
                        UserControlHistogram histogram
                            = new UserControlHistogram(testresultstatistic, _resulttype, GraphDataType.Sample, "");

                        maingrid.RowDefinitions.Add(row2);
                        maingrid.Children.Add((UserControlHistogram)histogram);
                        Grid.SetRow((UserControlHistogram)histogram, DataGridNr++);
                    }

                    groupGraphView.Content = maingrid;
                }
            }
        }

        /// <summary>
        /// Shows a Pareto chart and a line graph of the grading statistics in fixed rows 0 and 1.
        /// With no grading data, neither control is added and an empty grid remains.
        /// </summary>
        private void LoadGraphView04()
        {
            groupGraphView.Content = null;
            Grid maingrid = new Grid();

            if (_measresultstatistics != null)
            {
                byte testresult = Convert.ToByte(_resulttype);
                TestResultTypeStatistic testresultstatistic = _measresultstatistics.GetTestResultTypeStatistic(testresult);
                if (testresultstatistic != null)
                {
                    RowDefinition row1 = new RowDefinition();
                    RowDefinition row2 = new RowDefinition();
                    ObservableCollection<GeneralStatisticsWithCategory> statswithcat = testresultstatistic.rcod_stats;
                    if (statswithcat != null && statswithcat.Count > 0)
                    {
                        // Add UserControlParetogram for rcod_stats
                        UserControlParetogram paregraph
                            = new UserControlParetogram(statswithcat, _resulttype, WELRORA.CondorSigma.Resources.Grading);
                        maingrid.RowDefinitions.Add(row1);
                        maingrid.Children.Add((UserControlParetogram)paregraph);
                        Grid.SetRow((UserControlParetogram)paregraph, 0);

                        // Add UserControlLineGraph for rcod_stats
                        UserControlLineGraph linegraph
                            = new UserControlLineGraph(statswithcat, _resulttype, null, WELRORA.CondorSigma.Resources.Grading, true);
                        maingrid.RowDefinitions.Add(row2);
                        maingrid.Children.Add((UserControlLineGraph)linegraph);
                        Grid.SetRow((UserControlLineGraph)linegraph, 1);
                    }

                    groupGraphView.Content = maingrid;
                }
            }
        }

        /// <summary>
        /// Mirrors view 3 for group statistics. The difference is that the line graph gets
        /// _spcparameters and the group name, where view 3 passes null and the sample label.
        /// </summary>
        private void LoadGraphView05()
        {
            groupGraphView.Content = null;
            Grid maingrid = new Grid();
            RowDefinition row1 = new RowDefinition();
            RowDefinition row2 = new RowDefinition();

            if (_measresultstatistics != null)
            {
                byte testresult = Convert.ToByte(_resulttype);
                TestResultTypeStatistic testresultstatistic = _measresultstatistics.GetTestResultTypeStatistic(testresult);
                if (testresultstatistic != null)
                {
                    ObservableCollection<GeneralStatisticsWithCategory> statswithcat = testresultstatistic.group_stats;
                    StatisticsOverStatistics statoversta = testresultstatistic.group_osta;

                    int DataGridNr = 0;
                    if (statswithcat != null && statswithcat.Count > 0)
                    {
                        // Add UserControLineGraph for group statistic
                        UserControlLineGraph linegraph
                            = new UserControlLineGraph(statswithcat, _resulttype, _spcparameters, _measresultstatistics.GroupName, false);

                        maingrid.RowDefinitions.Add(row1);
                        maingrid.Children.Add((UserControlLineGraph)linegraph);
                        Grid.SetRow((UserControlLineGraph)linegraph, DataGridNr++);
                    }
                    if (statoversta != null && statoversta.N > 0)
                    {
                        // Add UserControlHistogram for group statistic
                        UserControlHistogram histogram
                            = new UserControlHistogram(testresultstatistic, _resulttype, GraphDataType.Grouping, _measresultstatistics.GroupName);

                        maingrid.RowDefinitions.Add(row2);
                        maingrid.Children.Add((UserControlHistogram)histogram);
                        Grid.SetRow((UserControlHistogram)histogram, DataGridNr++);
                    }

                    groupGraphView.Content = maingrid;
                }
            }
        }

        /// <summary>
        /// Shows one multi graph. Group statistics come first, and sample statistics are used only
        /// when there is no group data. With neither, the content stays null.
        /// </summary>
        private void LoadGraphView06()
        {
            groupGraphView.Content = null;
            if (_measresultstatistics != null)
            {
                byte testresult = Convert.ToByte(_resulttype);
                TestResultTypeStatistic testresultstatistic = _measresultstatistics.GetTestResultTypeStatistic(testresult);

                // graph needs SPC parameters
                if (_spcparameters == null)
                    _spcparameters = new SPCParametersForStatistics(_methodsetting);

                if (testresultstatistic != null)
                {
                    ObservableCollection<GeneralStatisticsWithCategory> statswithcat_gr = testresultstatistic.group_stats;
                    ObservableCollection<GeneralStatisticsWithCategory> statswithcat_sm = testresultstatistic.samp_stats;

                    groupGraphView.Content = null;
                    if (statswithcat_gr != null && statswithcat_gr.Count > 0)
                    {
                        groupGraphView.Content
                            = new UserControlMultiGraph(statswithcat_gr, _resulttype, _methodsetting, _spcparameters, _measresultstatistics.GroupName);
                    }
                    else if (statswithcat_sm != null && statswithcat_sm.Count > 0)
                    {
                        groupGraphView.Content
                            = new UserControlMultiGraph(statswithcat_sm, _resulttype, _methodsetting, _spcparameters, WELRORA.CondorSigma.Resources.Sample_nr);
                    }
                }
            }
        }

        /// <summary>
        /// The action is logged before the window closes. An exception from Close goes to
        /// Utils.HandleException, and the window may then remain open.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Every checked view is rebuilt in button order. Each load replaces
        /// groupGraphView.Content, so if more than one button is checked, the last one's view is
        /// what remains.
        /// </summary>
        private void ReloadGraphViews()
        {
            if (ButtonShowView01.IsChecked == true) LoadGraphView01();
            if (ButtonShowView02.IsChecked == true) LoadGraphView02();
            if (ButtonShowView03.IsChecked == true) LoadGraphView03();
            if (ButtonShowView04.IsChecked == true) LoadGraphView04();
            if (ButtonShowView05.IsChecked == true) LoadGraphView05();
            if (ButtonShowView06.IsChecked == true) LoadGraphView06();
        }

        private void comboResultTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // This skips selection changes raised before the combo box has loaded, such as the
                // one the constructor's SelectedIndex can cause.
                if (comboResultTypes.IsLoaded)
                {
                    var def = comboResultTypes.SelectedItem as TestResultDefinition;
                    if (def != null)
                    {
                        // The type is updated first, then the user's units for it, and then the
                        // views are rebuilt. That order lets the new graphs use the new type's
                        // units.
                        _resulttype = def.TestResultType;

                        // set display units
                        var user = machineParameters.CurrentUser;
                        if (user != null)
                        {
                            TestResultUnitSettings.SetUserUnitforTestResult(user, _resulttype);
                        }

                        Trace.WriteLine("Show result type : " + _resulttype);

                        ReloadGraphViews();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
