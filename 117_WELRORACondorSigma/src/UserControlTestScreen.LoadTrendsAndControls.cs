/*
 * Builds the right-hand graph area and fills the sensor, method, form and export selectors of the
 * test screen. Each Load…Trends, Load…Graphs or LoadShowStatistics method first clears
 * groupGraphView. Most then build a fresh Grid of star-sized rows and fill it with chart or table
 * controls. Their data comes from the TestResultTypeStatistic that measresultstats returns for the
 * current resulttype. They share the fields measresultstats, resulttype, selectedmeas,
 * machineParameters, repository, _tester and _grrmode. LoadRequiredData is expected to have filled
 * _all_forms before LoadSensorMethodForms binds it to comboForms and range-checks its selection
 * against it.
 */
using AutomationModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WELRORA.BaseClasses;
using WELRORA.BridgeInterfaces;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;
using Xceed.Wpf.DataGrid;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlTestScreen.xaml
    /// </summary>
    public partial class UserControlTestScreen : UserControl, IUserControlWithAuthorisations, IUserControlWithPictureIcon, INotifyPropertyChanged, IAutomationContainerControl, IMeasurementCalculationProvider, IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
    {
        /// <summary>
        /// Shows tables instead of graphs: up to three UserControlDataGridStatistics stacked in
        /// rows. The tables are sample statistics (grr mode only), group statistics and grading
        /// statistics. A row is added only when its collection is non-empty, and itemcounter gives
        /// the next free row. For example, outside grr mode with no group statistics but some
        /// grading statistics, the grading table lands in row 0 of a one-row grid.
        /// </summary>
        private void LoadShowStatistics()
        {
            // Cleared up front, so the area stays empty when measresultstats is null, no statistic
            // exists for the result type, or an exception is caught below.
            groupGraphView.Content = null;

            if (measresultstats != null)
            {
                //create a grid
                RowDefinition rd00 = null;
                // rd00 is only created in grr mode, and its being non-null is what later enables
                // the sample statistics table.
                if (_grrmode)
                {
                    //only use for sample/stats.
                    rd00 = new RowDefinition();
                }
                RowDefinition rd0 = new RowDefinition();
                RowDefinition rd1 = new RowDefinition();

                Grid thegrid = new Grid();
                thegrid.Margin = new Thickness(0);

                try
                {
                    // A resulttype that does not fit in a byte makes Convert.ToByte throw, and
                    // that is reported by the catch at the end of this method.
                    byte result_type = Convert.ToByte(resulttype);
                    TestResultTypeStatistic testresultstat = measresultstats.GetTestResultTypeStatistic(result_type);

                    if (testresultstat != null)
                    {
                        int itemcounter = 0;

                        if (rd00 != null)
                        {
                            //add sample stats and group stats.
                            ObservableCollection<GeneralStatisticsWithCategory> gswc = testresultstat.samp_stats;
                            if (gswc != null && gswc.Count > 0)
                            {
                                // Only the sample table receives itemdictionary and
                                // formfield_columns; the group and grading tables below pass null
                                // for both.
                                UserControlDataGridStatistics uesampstat = new UserControlDataGridStatistics(gswc, itemdictionary, formfield_columns, resulttype, Properties.Resources.F2_Sample_statistics_for, Properties.Resources.Sample_nr, _grrmode);
                                thegrid.RowDefinitions.Add(rd00);
                                thegrid.Children.Add(uesampstat);
                                Grid.SetRow(uesampstat, itemcounter);
                                itemcounter++;
                            }
                        }

                        //results / stats view based on form.
                        ObservableCollection<GeneralStatisticsWithCategory> gsgroupc = testresultstat.group_stats;
                        if (gsgroupc != null && gsgroupc.Count > 0)
                        {

                            // The group table is titled with the group name held by
                            // measresultstats rather than a fixed resource string.
                            UserControlDataGridStatistics uegroupstat = new UserControlDataGridStatistics(gsgroupc, null, null, resulttype, Properties.Resources.F2_Group_statistics_for, measresultstats.GroupName, _grrmode);
                            thegrid.RowDefinitions.Add(rd0);
                            thegrid.Children.Add(uegroupstat);
                            Grid.SetRow(uegroupstat, itemcounter);
                            itemcounter++;
                        }

                        //Always show grading
                        ObservableCollection<GeneralStatisticsWithCategory> gsgradingc = testresultstat.rcod_stats;
                        if (gsgradingc != null && gsgradingc.Count > 0)
                        {
                            UserControlDataGridStatistics uegradingstat = new UserControlDataGridStatistics(gsgradingc, null, null, resulttype, Properties.Resources.F2_Grading_statistics_for, Properties.Resources.Grading, _grrmode);
                            thegrid.RowDefinitions.Add(rd1);
                            thegrid.Children.Add(uegradingstat);
                            // itemcounter is not advanced after the grading table because it is
                            // always the last row added.
                            Grid.SetRow(uegradingstat, itemcounter);
                        }

                        // Assigned even when none of the three collections had items, which leaves
                        // an empty grid in the view.
                        groupGraphView.Content = thegrid;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Shows one histogram and one general statistics panel for all results of the current
        /// result type. The histogram spans rows 0 and 1 of three equal star rows, so it gets two
        /// thirds of the height. On a 600 px area, for example, that is 400 px for the histogram
        /// and 200 px for the statistics.
        /// </summary>
        private void LoadAllTrends()
        {
            groupGraphView.Content = null;

            //create a grid
            Grid thegrid = new Grid();
            thegrid.Margin = new Thickness(0);

            RowDefinition rd0 = new RowDefinition();
            RowDefinition rd1 = new RowDefinition();
            RowDefinition rd2 = new RowDefinition();

            thegrid.RowDefinitions.Add(rd0);
            thegrid.RowDefinitions.Add(rd1);
            thegrid.RowDefinitions.Add(rd2);

            // Called before any control is created, so whatever it sets for the current user and
            // result type is in place when the graphs are built.
            if (machineParameters.CurrentUser != null)
            {
                TestResultUnitSettings.SetUserUnitforTestResult(machineParameters.CurrentUser, resulttype);
            }

            // Requires at least one measurement and at least one result statistic; otherwise
            // groupGraphView keeps the null content set above.
            if (measurements != null && measurements.Count > 0 && measresultstats != null && measresultstats.result_stats != null && measresultstats.result_stats.Count > 0)
            {
                byte result_type = Convert.ToByte(resulttype);
                TestResultTypeStatistic testresultstat = measresultstats.GetTestResultTypeStatistic(result_type);
                if (testresultstat != null)
                {
                    //one of each, straight
                    UserControlHistogram uetrend = new UserControlHistogram(testresultstat.all_result_stats, resulttype);
                    thegrid.Children.Add(uetrend);
                    Grid.SetRow(uetrend, 0);
                    Grid.SetRowSpan(uetrend, 2);
                    UserControlGeneralStatistics gestat = new UserControlGeneralStatistics(testresultstat.all_result_stats, resulttype);
                    thegrid.Children.Add(gestat);
                    Grid.SetRow(gestat, 2);

                    // Content is only assigned when a statistic exists for this result type;
                    // without one the area stays empty.
                    groupGraphView.Content = thegrid;
                }
            }
        }

        /// <summary>
        /// Shows the graphs for the single sample held in selectedmeas. When sampnr is zero or
        /// negative nothing happens at all, and whatever groupGraphView showed before is left in
        /// place.
        /// </summary>
        private void LoadMeasurementTrendsForSample()
        {
            if (selectedmeas.sampnr > 0)
            {
                groupGraphView.Content = null;

                //create a grid
                Grid thegrid = new Grid();
                thegrid.Margin = new Thickness(0);

                RowDefinition rd0 = new RowDefinition();
                RowDefinition rd1 = new RowDefinition();
                RowDefinition rd2 = new RowDefinition();

                thegrid.RowDefinitions.Add(rd0);
                thegrid.RowDefinitions.Add(rd1);
                thegrid.RowDefinitions.Add(rd2);

                if (machineParameters.CurrentUser != null)
                {
                    TestResultUnitSettings.SetUserUnitforTestResult(machineParameters.CurrentUser, resulttype);
                }

                //upper row, tweezer results per sample
                UserControlSampleLineGraph uem1 = new UserControlSampleLineGraph(selectedmeas.sampnr, resulttype, spcstatisticparameters);
                thegrid.Children.Add(uem1);
                Grid.SetRow(uem1, 0);
                Grid.SetRowSpan(uem1, 2);

                if (measresultstats != null)
                {
                    byte result_type = Convert.ToByte(resulttype);
                    if (result_type >= 0)
                    {
                        TestResultTypeStatistic testresultstat = measresultstats.GetTestResultTypeStatistic(result_type);

                        if (testresultstat != null)
                        {
                            ObservableCollection<GeneralStatisticsWithCategory> gswc = testresultstat.samp_stats;

                            if (gswc != null)
                            {
                                // Works on a List copy so that List.Find can be used to pick the
                                // entry for the selected sample.
                                List<GeneralStatisticsWithCategory> gscc = gswc.ToList();
                                if (gscc != null && gscc.Count > 0)
                                {
                                    //find the one for the selected sample.
                                    GeneralStatisticsWithCategory gssc = gscc.Find(s => (int)s.Category == selectedmeas.sampnr);
                                    if (gssc != null)
                                    {
                                        //one histogram for result count
                                        UserControlGeneralStatistics gestat = new UserControlGeneralStatistics(gssc, resulttype);
                                        thegrid.Children.Add(gestat);
                                        Grid.SetRow(gestat, 2);
                                    }
                                }
                            }
                        }
                    }
                }
                // Assigned even when no statistic was found, so the line graph is shown on its own
                // in that case.
                groupGraphView.Content = thegrid;
            }
        }

        /// <summary>
        /// Shows up to two rows for sample-level trends: a line graph over the sample statistics
        /// and a histogram of the statistics over samples. rowcounter keeps the rows packed, so
        /// when there are no sample statistics the histogram alone sits in row 0.
        /// </summary>
        private void LoadSampleTrends()
        {
            groupGraphView.Content = null;

            //create a grid
            Grid thegrid = new Grid();
            thegrid.Margin = new Thickness(0);
            RowDefinition rd0 = new RowDefinition();
            RowDefinition rd1 = new RowDefinition();

            if (machineParameters.CurrentUser != null)
            {
                TestResultUnitSettings.SetUserUnitforTestResult(machineParameters.CurrentUser, resulttype);
            }

            if (measresultstats != null)
            {
                byte result_type = Convert.ToByte(resulttype);
                if (result_type >= 0)
                {
                    TestResultTypeStatistic testresultstat = measresultstats.GetTestResultTypeStatistic(result_type);

                    if (testresultstat != null)
                    {
                        //upper row, tweezer results
                        ObservableCollection<GeneralStatisticsWithCategory> gswc = testresultstat.samp_stats;
                        // samp_osta only gates the histogram below; the histogram itself is built
                        // from the whole testresultstat with GraphDataType.Sample.
                        StatisticsOverStatistics sostat = testresultstat.samp_osta;

                        int rowcounter = 0;
                        //upper row, tweezer results
                        if (gswc != null && gswc.Count > 0)
                        {
                            // The last argument is passed as true here and in the other line
                            // graphs of this class.
                            UserControlLineGraph uem1 = new UserControlLineGraph(gswc, resulttype, spcstatisticparameters, Properties.Resources.Sample_nr, true);
                            thegrid.RowDefinitions.Add(rd0);
                            thegrid.Children.Add(uem1);
                            Grid.SetRow(uem1, rowcounter);
                            rowcounter++;
                        }

                        // There is also a possibility that there is only one sample and one measurement.
                        // in this case saverage, smax and smin are limited to the actual value and therefore the result will be zero.
                        // OSTA with a zero value will result in a sum of zero.
                        // If this happens, dont show the OSTA over Samples
                        if (sostat != null && sostat.N > 0)
                        {
                            //one histogram for result count
                            UserControlHistogram uetrend1 = new UserControlHistogram(testresultstat, resulttype, GraphDataType.Sample);
                            thegrid.RowDefinitions.Add(rd1);
                            thegrid.Children.Add(uetrend1);
                            Grid.SetRow(uetrend1, rowcounter);
                            rowcounter++;
                        }

                        groupGraphView.Content = thegrid;
                    }
                }
            }
        }

        /// <summary>
        /// Shows grading (result code) statistics as a Pareto chart on top and a line graph below.
        /// Both are added together or not at all, depending on whether rcod_stats has items.
        /// </summary>
        private void LoadGradingTrends()
        {
            groupGraphView.Content = null;

            //create a grid
            Grid thegrid = new Grid();
            thegrid.Margin = new Thickness(0);

            if (machineParameters.CurrentUser != null)
            {
                TestResultUnitSettings.SetUserUnitforTestResult(machineParameters.CurrentUser, resulttype);
            }

            if (measresultstats != null)
            {
                byte result_type = Convert.ToByte(resulttype);
                if (result_type >= 0)
                {
                    TestResultTypeStatistic testresultstat = measresultstats.GetTestResultTypeStatistic(result_type);

                    if (testresultstat != null)
                    {
                        RowDefinition rdtop = new RowDefinition();
                        RowDefinition rdbottom = new RowDefinition();
                        // The row definitions are only added to the grid inside the branch below,
                        // so with no grading statistics the grid has no rows and shows nothing.
                        ObservableCollection<GeneralStatisticsWithCategory> gswc = testresultstat.rcod_stats;
                        if (gswc != null && gswc.Count > 0)
                        {
                            UserControlParetogram uetrend = new UserControlParetogram(gswc, resulttype, Properties.Resources.Grading);
                            thegrid.RowDefinitions.Add(rdtop);
                            thegrid.Children.Add(uetrend);
                            Grid.SetRow(uetrend, 0);

                            UserControlLineGraph uem1 = new UserControlLineGraph(gswc, resulttype, spcstatisticparameters, Properties.Resources.Grading, true);
                            thegrid.RowDefinitions.Add(rdbottom);
                            thegrid.Children.Add(uem1);
                            Grid.SetRow(uem1, 1);
                        }
                        groupGraphView.Content = thegrid;
                    }
                }
            }
        }

        /// <summary>
        /// Group-level counterpart of LoadSampleTrends. It uses group_stats and group_osta, and it
        /// labels both graphs with the group name from measresultstats. As there, rowcounter packs
        /// the rows so a lone histogram sits in row 0.
        /// </summary>
        private void LoadGroupTrends()
        {
            groupGraphView.Content = null;

            //create a grid
            Grid thegrid = new Grid();
            thegrid.Margin = new Thickness(0);

            RowDefinition rd0 = new RowDefinition();
            RowDefinition rd1 = new RowDefinition();

            if (machineParameters.CurrentUser != null)
            {
                TestResultUnitSettings.SetUserUnitforTestResult(machineParameters.CurrentUser, resulttype);
            }
            if (measresultstats != null)
            {
                byte result_type = Convert.ToByte(resulttype);
                if (result_type >= 0)
                {
                    TestResultTypeStatistic testresultstat = measresultstats.GetTestResultTypeStatistic(result_type);

                    if (testresultstat != null)
                    {
                        ObservableCollection<GeneralStatisticsWithCategory> gswc = testresultstat.group_stats;
                        StatisticsOverStatistics sostat = testresultstat.group_osta;

                        //upper row, grouping results
                        int rowcounter = 0;
                        //upper row, grouping results
                        if (gswc != null && gswc.Count > 0)
                        {
                            UserControlLineGraph uegroup = new UserControlLineGraph(gswc, resulttype, spcstatisticparameters, measresultstats.GroupName, true);
                            thegrid.RowDefinitions.Add(rd0);
                            thegrid.Children.Add(uegroup);
                            Grid.SetRow(uegroup, rowcounter);
                            rowcounter++;
                        }

                        // There is also a possibility that there is only one sample and one measurement.
                        // in this case saverage, smax and smin are limited to the actual value and therefore the result will be zero.
                        // OSTA with a zero value will result in a sum of zero.
                        // If this happens, dont show the OSTA over Samples
                        if (sostat != null && sostat.N > 0)
                        {
                            //one histogram for result count
                            UserControlHistogram uetrend1 = new UserControlHistogram(testresultstat, resulttype, GraphDataType.Grouping, measresultstats.GroupName);
                            // The histogram takes the row after the line graph, or row 0 when
                            // there were no group statistics.
                            thegrid.RowDefinitions.Add(rd1);
                            thegrid.Children.Add(uetrend1);
                            Grid.SetRow(uetrend1, rowcounter);
                        }
                        groupGraphView.Content = thegrid;
                    }
                }
            }
        }

        /// <summary>
        /// Puts a single UserControlMultiGraph straight into the view instead of a grid. It does so
        /// only when a method is selected and a sensor assembly is active. The selected method must
        /// also define the current result type. Group statistics are preferred; sample statistics,
        /// labelled with the sample-number resource, are the fallback. When neither has items the
        /// view stays empty.
        /// </summary>
        private void LoadMultiTrendGraphs()
        {
            groupGraphView.Content = null;

            if (machineParameters.CurrentUser != null)
            {
                TestResultUnitSettings.SetUserUnitforTestResult(machineParameters.CurrentUser, resulttype);
            }

            if (measresultstats != null)
            {
                ISensorAssembly sensorass = _tester.CurrentlyActiveSensorAssembly;
                IMethod formmethphys = machineParameters.CurrentlySelectedMethod;

                if (formmethphys != null && sensorass != null)
                {
                    List<TestResultDefinition> testresultdefs = formmethphys.TestResultDefinitions;
                    if (testresultdefs != null && testresultdefs.Count > 0)
                    {
                        // The found definition is only used as a gate; the graph itself receives
                        // the whole method.
                        TestResultDefinition testresult = testresultdefs.Find(d => d.TestResultType == resulttype);

                        if (testresult != null)
                        {
                            byte result_type = Convert.ToByte(resulttype);
                            if (result_type >= 0)
                            {
                                TestResultTypeStatistic testresultstat = measresultstats.GetTestResultTypeStatistic(result_type);

                                if (testresultstat != null)
                                {
                                    ObservableCollection<GeneralStatisticsWithCategory> gswcgroup = testresultstat.group_stats;
                                    if (gswcgroup != null && gswcgroup.Count > 0)
                                    {
                                        UserControlMultiGraph uemulti = new UserControlMultiGraph(gswcgroup, resulttype, formmethphys, spcstatisticparameters, measresultstats.GroupName);
                                        groupGraphView.Content = uemulti;
                                    }
                                    else
                                    {
                                        ObservableCollection<GeneralStatisticsWithCategory> gswcsamp = testresultstat.samp_stats;
                                        if (gswcsamp != null && gswcsamp.Count > 0)
                                        {
                                            UserControlMultiGraph uemulti = new UserControlMultiGraph(gswcsamp, resulttype, formmethphys, spcstatisticparameters, Properties.Resources.Sample_nr);
                                            groupGraphView.Content = uemulti;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows two time–distance graphs for the row selected in dbSamples. They differ only in
        /// the third constructor argument, false for the top row and true for the bottom. Nothing
        /// is done while loadingmeasurements is set. This leaves the previous content in place
        /// rather than reading a selection that may still be changing.
        /// </summary>
        private void LoadSpeedGraphs()
        {
            if (!loadingmeasurements)
            {
                groupGraphView.Content = null;

                //create a grid
                Grid thegrid = new Grid();
                thegrid.Margin = new Thickness(0);

                RowDefinition rd0 = new RowDefinition();
                RowDefinition rd1 = new RowDefinition();

                thegrid.RowDefinitions.Add(rd0);
                thegrid.RowDefinitions.Add(rd1);

                Xceed.Wpf.DataGrid.DataGridControl aDatagrid = dbSamples;

                IMeasurement measurement = null;
                // The cast yields null when nothing or a non-measurement item is selected, and
                // then only an empty two-row grid is shown.
                MEAS_Measurements mres = aDatagrid.SelectedItem as MEAS_Measurements;
                IMethod formmethphys = machineParameters.CurrentlySelectedMethod;
                ISensorAssembly sensorass = _tester.CurrentlyActiveSensorAssembly;

                if (mres != null && formmethphys != null)
                {
                    //Get times of this sample/measurement
                    measurement = repository.MeasurementReadDetails(machineParameters.ResultsDir, mres);

                    // Mirrors the grid selection into selectedmeas, which
                    // LoadMeasurementTrendsForSample reads.
                    if (selectedmeas.sampnr != mres.MEAS_SampleNr || selectedmeas.measnr != mres.MEAS_MeasurementNr)
                    {
                        selectedmeas.sampnr = mres.MEAS_SampleNr;
                        selectedmeas.measnr = mres.MEAS_MeasurementNr;
                    }

                    if (measurement != null)
                    {
                        // Called with the selected sample and measurement numbers before the
                        // graphs are built.
                        BaseMeasurement.SuggestFileNameMeasurement(mres.MEAS_SampleNr, mres.MEAS_MeasurementNr);

                        UserControlTimeDistanceGraph uecgraph = new UserControlTimeDistanceGraph(measurement, resulttype, false, false);
                        thegrid.Children.Add(uecgraph);
                        Grid.SetRow(uecgraph, 0);

                        UserControlTimeDistanceGraph uecgraph2 = new UserControlTimeDistanceGraph(measurement, resulttype, true, false);
                        thegrid.Children.Add(uecgraph2);
                        Grid.SetRow(uecgraph2, 1);
                    }
                }
                // Assigned in every non-loading case, even when no graphs were added.
                groupGraphView.Content = thegrid;
            }
        }

        /// <summary>
        /// Fills comboSensorList for an automation setup. It does not look up a method per sensor
        /// assembly or check repository, which is where it differs from LoadSensorControl. The
        /// combo items are the indices 0..n-1 while its DataContext is the assembly array. With
        /// three assemblies, for example, the items are 0, 1 and 2, and the selection starts at the
        /// unit's active position.
        /// </summary>
        private void LoadAutomationSensorControl()
        {
            try
            {
                var unit = _tester.MeasurementUnit;

                if (unit != null)
                {
                    var sensorAssemblies = unit.SensorAssemblies;
                    if (sensorAssemblies != null)
                    {
                        // With no assemblies the combo is left untouched, but the picture and
                        // visibility below are still updated.
                        int numMeasurementCFs = sensorAssemblies.Length;

                        if (numMeasurementCFs > 0)
                        {
                            int[] measurementAssemblyIndices = new int[numMeasurementCFs];

                            for (int i = 0; i < numMeasurementCFs; ++i)
                            {
                                try
                                {
                                    measurementAssemblyIndices[i] = i;
                                }
                                catch (CollectedDatabaseFunctionsException ef)
                                {
                                    Utils.HandleExpectedException(ef);
                                }
                            }

                            try
                            {
                                // BeginInit/EndInit batch the DataContext, ItemsSource and
                                // SelectedIndex changes, and the finally makes sure EndInit runs
                                // even if one of them throws.
                                comboSensorList.BeginInit();
                                comboSensorList.DataContext = sensorAssemblies;
                                comboSensorList.ItemsSource = measurementAssemblyIndices;
                                comboSensorList.SelectedIndex = unit.PositionIndexActiveSensor;
                            }
                            finally
                            {
                                // The selected method is cleared on both the normal and the
                                // exception path, before EndInit completes the combo's
                                // initialisation.
                                machineParameters.CurrentlySelectedMethod = null;
                                comboSensorList.EndInit();
                            }
                        }
                    }
                }

                // Only a mounted head with a known unit shows the unit picture and the sensor
                // list; in every other case a "no unit mounted" element replaces the picture and
                // the list collapses.
                if (_tester.HeadMounted && unit != null)
                {
                    placeHolderMU.Content = unit.GetUserControlMUPicture(placeHolderMU.Width, placeHolderMU.Height);
                    stackSensorList.Visibility = Visibility.Visible;
                }
                else
                {
                    placeHolderMU.Content = _tester.GetUIElementNoMeasurementUnitMounted(placeHolderMU.Width, placeHolderMU.Height);
                    stackSensorList.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }

        /// <summary>
        /// Same combo and picture setup as LoadAutomationSensorControl. The difference is that
        /// repository.SetMethodForSensorAssembly is also called for each non-null assembly that
        /// reports IsValid. It returns at once when there is no repository, because the
        /// per-assembly calls need it.
        /// </summary>
        private void LoadSensorControl()
        {
            if (repository == null)
            {
                return;
            }
            try
            {
                {
                    var unit = _tester.MeasurementUnit;

                    if (unit != null)
                    {
                        var sensorAssemblies = unit.SensorAssemblies;
                        if (sensorAssemblies != null)
                        {
                            int numMeasurementCFs = sensorAssemblies.Length;

                            if (numMeasurementCFs > 0)
                            {
                                int[] measurementAssemblyIndices = new int[numMeasurementCFs];

                                for (int i = 0; i < numMeasurementCFs; ++i)
                                {
                                    // The try is per assembly. A
                                    // CollectedDatabaseFunctionsException for one assembly is
                                    // reported as expected and the loop goes on with the next one,
                                    // so one failing assembly does not stop the combo from being
                                    // filled.
                                    try
                                    {
                                        measurementAssemblyIndices[i] = i;
                                        ISensorAssembly sensorAssembly = sensorAssemblies[i];
                                        if (sensorAssembly != null && sensorAssembly.IsValid())
                                        {
                                            repository.SetMethodForSensorAssembly(sensorAssembly);
                                        }
                                    }
                                    catch (CollectedDatabaseFunctionsException ef)
                                    {
                                        Utils.HandleExpectedException(ef);
                                    }
                                }

                                try
                                {
                                    comboSensorList.BeginInit();
                                    comboSensorList.DataContext = sensorAssemblies;
                                    comboSensorList.ItemsSource = measurementAssemblyIndices;
                                    comboSensorList.SelectedIndex = unit.PositionIndexActiveSensor;
                                }
                                finally
                                {
                                    // As in LoadAutomationSensorControl, the selected method is
                                    // cleared whether or not setting up the combo succeeded.
                                    machineParameters.CurrentlySelectedMethod = null;
                                    comboSensorList.EndInit();
                                }
                            }
                        }
                    }

                    if (_tester.HeadMounted && unit != null)
                    {
                        placeHolderMU.Content = unit.GetUserControlMUPicture(placeHolderMU.Width, placeHolderMU.Height);
                        stackSensorList.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        placeHolderMU.Content = _tester.GetUIElementNoMeasurementUnitMounted(placeHolderMU.Width, placeHolderMU.Height);
                        stackSensorList.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }
        /// <summary>
        /// Loads the list of forms into _all_forms outside grr mode; in grr mode _all_forms is left
        /// as it was. Only an EntityException from the repository is caught here; other exceptions
        /// propagate to the caller.
        /// </summary>
        private void LoadRequiredData()
        {
            if (repository == null)
            {
                return;
            }
            try
            {
                if (!_grrmode)
                {
                    string testercode = null;
                    // When FilterOnTester is set, forms are requested for this tester's serial
                    // number; otherwise testercode stays null.
                    if (machineParameters.FilterOnTester && _tester != null)
                    {
                        testercode = _tester.SerialNumber;
                    }

                    List<FORM_Forms> resultforms = repository.GetAllForms(testercode);
                    if (resultforms == null)
                    {
                        // A null result becomes an empty list so the insert below always has a
                        // list to work on.
                        _all_forms = new List<FORM_Forms>();
                    }
                    else
                    {
                        _all_forms = resultforms;
                    }
                    // The "none" form always sits at index 0, which is the default that
                    // LoadSensorMethodForms selects with SelectedIndex 0.
                    _all_forms.Insert(0, repository.GetNoneForm());
                }
            }
            catch (System.Data.Entity.Core.EntityException eex1)
            {
                Utils.HandleException(eex1);
            }
        }

        /// <summary>
        /// Builds the export data-structure dictionary and loads export settings from the base
        /// directory into availableExports. When no export types are configured, availableExports
        /// is left unchanged.
        /// </summary>
        private void LoadAvailableExports()
        {
            try
            {
                List<ISPCDataExport> LstAvailableExports = machineParameters.AvailableExportTypes;
                if (LstAvailableExports != null && LstAvailableExports.Count > 0)
                {
                    // fill dictionary with lot and operator info.
                    // as we potentially load many export form's datastructure's, this needs only to be filled once for performance.

                    // create the data structure dictionary
                    Dictionary<string, object> datastructuredefinition = repository.ExportDataStructureDefinition();

                    // The structure is filled for the last sample number in the database and the
                    // last measurement number of that sample.
                    int maxsample = repository.GetLastSampleNrInDatabase();
                    int maxmeas = repository.GetLastMeasurementNr(maxsample);

                    repository.FillDataStructureDefinition(datastructuredefinition, maxsample, maxmeas);
                    availableExports = SPCDataExportList.LoadExportSettings(machineParameters.BaseDir, LstAvailableExports, datastructuredefinition);
                }
            }
            catch (System.Data.Entity.Core.EntityException eex1)
            {
                Utils.HandleException(eex1);
            }
        }

        /// <summary>
        /// Fills comboAutomationMethods for the automation number reported by the given model
        /// services. It also sets FormNr and the selected method from the first resolvable entry
        /// and reloads the result codes. It returns early, changing nothing, when there is no
        /// repository, no services object or no automation number.
        /// </summary>
        private void LoadAutomationMethods(IAutomationModelServices modelservicees)
        {
            if (repository == null)
            {
                return;
            }

            if (modelservicees == null)
            {
                //There must be a method defined in the tester.db, so for non grading testers this can be empty.
                return;
            }

            int? automationresponsenr = modelservicees.GetAutomationNr();
            if (!automationresponsenr.HasValue)
            {
                return;
            }
            List<MACR_SampleDefinitions> methodnumbersforreponse = repository.GetSampleDefinitionsForAutomation(automationresponsenr.Value);
            List<METH_Methods> formsmethods = new List<METH_Methods>();
            // Cleared before the loop, so it stays null when no entry resolves to a method with
            // settings.
            machineParameters.CurrentlySelectedMethod = null;
            if (methodnumbersforreponse != null)
            {
                // counter only advances for entries whose method was found, so "first" means the
                // first resolvable method, not the first definition. Take definitions [no method,
                // method 5 without form, method 7 with form 2]. That gives a list of methods 5 and
                // 7, FormNr 0, and the selected method built from method 5.
                int counter = 1;
                foreach (MACR_SampleDefinitions macr in methodnumbersforreponse)
                {
                    int? methodnumber = macr.MACR_MethodNr;
                    if (methodnumber.HasValue)
                    {
                        METH_Methods metho = repository.TryGetMethodByNumber(methodnumber.Value);
                        if (metho != null)
                        {
                            formsmethods.Add(metho);
                            if (counter == 1)
                            {
                                //set to first for overall form
                                if (!macr.MACR_FormNr.HasValue)
                                {
                                    FormNr = 0;
                                }
                                else
                                {
                                    FormNr = macr.MACR_FormNr.Value;
                                }

                                // If GetMethodSetting returns null, CurrentlySelectedMethod stays
                                // null even though FormNr has already been set.
                                IMethod formmeth = repository.GetMethodSetting(metho);
                                if (formmeth != null)
                                {
                                    machineParameters.CurrentlySelectedMethod = formmeth;
                                }
                            }
                            counter++;
                        }
                    }
                }
            }

            List<RCOD_Resultcodes> lstRCOD = repository.GetAllResultcodes();
            if (lstRCOD != null)
            {
                // A null result keeps whatever resultcodes held before; the check below only
                // guarantees the collection is not null.
                resultcodes = new ObservableCollection<RCOD_Resultcodes>(lstRCOD);
            }
            if (resultcodes == null)
            {
                resultcodes = new ObservableCollection<RCOD_Resultcodes>();
            }

            comboAutomationMethods.ItemsSource = formsmethods;
            // Index 0 matches the method whose settings were selected above, since that method was
            // the first one added to formsmethods.
            comboAutomationMethods.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills comboMethods and comboForms for the active sensor assembly and preselects the form
        /// and method stored in its sensor setting. The method list comes from repository queries,
        /// optionally filtered by tester serial number. In grr mode it only synchronises with the
        /// sensor's current method and returns before any combo is touched.
        /// </summary>
        private void LoadSensorMethodForms()
        {
            if (repository == null)
            {
                return;
            }

            // in grr mode the form/method selection is disabled and invisible
            if (_grrmode)
            {
                // synchronize form and method view with the current method belonging to the sensor.
                SyncCurrentlySelectedMethod();
                return;
            }

            try
            {
                comboMethods.BeginInit();
                comboForms.BeginInit();
                // Cleared before the sensor check: without a valid active sensor the method combo
                // keeps no items and no selection is attempted.
                comboMethods.ItemsSource = null;
                _availablemethods = new List<METH_Methods>();
                ISensorAssembly sensorAssembly = _tester.CurrentlyActiveSensorAssembly;
                if (sensorAssembly != null && sensorAssembly.IsValid())
                {
                    string testercode = null;
                    if (machineParameters.FilterOnTester)
                    {
                        testercode = _tester.SerialNumber;
                    }

                    List<METH_Methods> methodsonsensor = null;
                    List<METH_Methods> methodsnotonsensor = null;

                    // With filtering disabled, the combo lists all methods, while the sensor-bound
                    // methods are kept in methodsnotonsensor only to validate the stored selection
                    // further down.
                    if (machineParameters.DisableFilterMethodsOnSensor)
                    {
                        // A method is bound to a sensor, but now it is enabled to use all methods with a sensor that needs calibration.
                        List<METH_Methods> onsensormet = repository.GetAllMethodsForSensor(sensorAssembly, false, testercode);
                        if (onsensormet != null)
                        {
                            methodsnotonsensor = onsensormet;
                        }
                        methodsonsensor = repository.GetAllMethods(false, testercode);
                    }
                    else
                    {
                        methodsonsensor = repository.GetAllMethodsForSensor(sensorAssembly, false, testercode);
                    }

                    if (methodsonsensor != null)
                    {
                        // A null query result keeps the empty list created above, so the combo is
                        // bound to an empty list rather than null.
                        _availablemethods = methodsonsensor;
                    }

                    comboMethods.ItemsSource = _availablemethods;
                    comboForms.ItemsSource = _all_forms;
                    //set to the one mentioned in the sensor setting...
                    SSET_SensorSetting ssetsettings = repository.GetSensorSetting(sensorAssembly);
                    if (ssetsettings != null)
                    {
                        //form selection
                        if (ssetsettings.SSET_FormNr > 0)
                        {
                            FORM_Forms formsresult = repository.TryGetFormNr(ssetsettings.SSET_FormNr.Value);
                            {
                                if (formsresult != null)
                                {
                                    FormNr = formsresult.FORM_FormNr;
                                    comboForms.SelectedItem = formsresult;
                                }
                                else
                                {
                                    // A form number that no longer resolves also falls back to
                                    // FormNr 0 and the first entry.
                                    FormNr = 0;
                                    comboForms.SelectedIndex = 0;
                                }
                            }
                        }
                        else
                        {
                            FormNr = 0;
                            comboForms.SelectedIndex = 0;
                        }

                        // When the setting holds no method number, no method is selected here.
                        if (ssetsettings.SSET_MethodNr != null)
                        {
                            METH_Methods gefondenmeth = repository.GetMethodByNumber(ssetsettings.SSET_MethodNr.Value);
                            if (machineParameters.DisableFilterMethodsOnSensor && methodsnotonsensor != null)
                            {
                                // Contains compares the found method with the sensor-bound list
                                // using METH_Methods equality; when it is not in that list the
                                // first sensor-bound method is used, or no selection (-1) when
                                // that list is empty.
                                if (methodsnotonsensor.Contains(gefondenmeth))
                                {
                                    comboMethods.SelectedItem = gefondenmeth;
                                }
                                else
                                {
                                    //method not on sensor, select first from filtered list
                                    gefondenmeth = methodsnotonsensor.FirstOrDefault();
                                    if (gefondenmeth != null)
                                    {
                                        comboMethods.SelectedItem = gefondenmeth;
                                    }
                                    else
                                    {
                                        comboMethods.SelectedIndex = -1;
                                    }
                                }
                            }
                            else
                            {
                                // Outside that case the stored method is only selected when it is
                                // not an automation method; otherwise the selection falls back to
                                // the first method in the list.
                                if (gefondenmeth != null && !gefondenmeth.METH_AutomationMethods)
                                {
                                    comboMethods.SelectedItem = gefondenmeth;
                                }
                                if (comboMethods.SelectedItem == null)
                                {
                                    //method setting not existing
                                    comboMethods.SelectedIndex = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
            finally
            {
                comboMethods.EndInit();
                comboForms.EndInit();
                // Runs on success and on caught exceptions, and relies on _all_forms being filled.
                // Any index outside the list, including -1 for no selection, is reset to 0, the
                // "none" form. With four forms, for example, an index of 5 becomes 0.
                if (comboForms.SelectedIndex < 0 ||
                    comboForms.SelectedIndex > (_all_forms.Count() - 1))
                {
                    comboForms.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Recalculates the statistics and, for low-privileged users, applies the SPC block. The
        /// check is skipped entirely while engineerLoginBusy is set or no user is logged in. The
        /// block applies only when measresultstats says SPC warnings block operators and the user
        /// passes none of the three role checks.
        /// </summary>
        private void CalculateStatisticsAndVerifySPCWarnings()
        {
            measresultstats.CalculateStatistics();

            if (!engineerLoginBusy)
            {
                User u = machineParameters.CurrentUser;
                if (u != null)
                {
                    // Only for operators below the level of engineer.
                    if (measresultstats.SPCWarningsBlockOperator && !u.IsWelroraUser() && !u.IsEngineer() && !u.IsSupervisor())
                    {
                        // Progress is only reported when PerformBlockForOperators returns
                        // non-empty warning text.
                        string warnings = PerformBlockForOperators();
                        if (!string.IsNullOrEmpty(warnings))
                        {
                            // Line breaks are removed from the block message so it fits on one
                            // progress line; e.g. "Limit\r\nexceeded" becomes "Limitexceeded". A
                            // null or empty message is passed as null, which string.Format writes
                            // as nothing.
                            Utils.ReportProgress(string.Format("SPC Warning: {0} causes block. {1}",
                                string.IsNullOrEmpty(measresultstats.SPCBlockMessage) ? null : measresultstats.SPCBlockMessage.Replace("\r\n", ""), warnings));
                        }
                    }
                }
            }
        }
    }

}
