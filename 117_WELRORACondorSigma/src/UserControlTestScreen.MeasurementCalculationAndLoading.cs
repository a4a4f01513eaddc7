/*
 * Recalculates stored measurements on the test screen and keeps the screen's cached result
 * dictionary, running statistics and data grid in step with the database. CalculateMeasurement and
 * the graph's recalculation handler follow the same sequence: sync the method, recalculate, write
 * the measurement and its detail files, read its results back, replace each old statistic value
 * with the new one, and then rebuild the grid and restore a selection. LoadMeasurements is the
 * full load path. It fills the result dictionary and result codes from the database before the
 * statistics are initialised from them, and it binds the grid last. The column helpers first hide
 * one unbound column per test result type, and PrepareColumn later shows the ones in use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WELRORA.SPCDatabase;
using System.Collections;
using WELRORA.Statistics;
using Xceed.Wpf.DataGrid;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;




namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlTestScreen.xaml
    /// </summary>

    public partial class UserControlTestScreen : UserControl, IUserControlWithAuthorisations, IUserControlWithPictureIcon, INotifyPropertyChanged, IAutomationContainerControl, IMeasurementCalculationProvider, IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
    {

        #region Methods

        //12 oct, 2017: Pass MEAS_Measurements additionally, because sample and meas numbers are needed for database save functions    
        public void CalculateMeasurement(MEAS_Measurements meas, IMeasurement imeas)
        {
            // The try covers the calculation and database work. The finally runs the grid refresh
            // even when imeas is null or a step throws, so the screen is reloaded either way.
            try
            {
                if (imeas != null)
                {
                    Utils45.OperatorLogSend(this, "CalculateMeasurement");
                    // set the method, needed dby imeasurement (in mgseaurement)
                    // and update the measurement observablecollection, with the current method>>we pass in the CurrentlySelectedMethod
                    imeas.Method.SyncDefinitionWithMethod(machineParameters.CurrentlySelectedMethod);
                    // IMeasurement: recalculate
                    imeas.Calculate(loadunscaledimages: true);
                    // update measurement in database
                    imeas.EndTime = DateTimeOffset.Now;
                    // The correlation factor is read once and passed to UpdateMeasurement. The
                    // statistics below use each result's own MRES_Correlation instead.
                    double corrfactor = repository.GetCorrelationFactor(meas);

                    repository.UpdateMeasurement(imeas, meas.MEAS_SampleNr, meas.MEAS_MeasurementNr, corrfactor);
                    // also save results to disk. Sample nr and meas nr are only provided for info.
                    repository.MeasurementSaveDetails(imeas, machineParameters.ResultsDir, meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);

                    // update measurement results in database
                    List<MRES_MeasurementResults> mreslist = repository.GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
                    // Results are read back from the database after saving, so the statistics are
                    // fed from the stored rows rather than from the in-memory IMeasurement.
                    if (mreslist != null)
                    {
                        foreach (MRES_MeasurementResults mres in mreslist)
                        {
                            // The key combines sample number, measurement number and result
                            // number, so every result of a measurement has its own entry.
                            MeasurementResultIndex idx = new MeasurementResultIndex(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr, mres.MRES_ResultNr);
                            // This new instance is never used: TryGetValue overwrites the out
                            // value, and on a miss it sets it to null, which sends the loop into
                            // the add branch below.
                            MRES_MeasurementResults oldmres = new MRES_MeasurementResults();
                            _mresdict.TryGetValue(idx, out oldmres);

                            // A cached result is swapped in the statistics by deleting its old
                            // corrected value and adding the new one. For example, an old result
                            // of 2.0 with correlation 1.5 removes 3.0, and a new result of 2.4
                            // then adds 3.6, because only MRES_Result is overwritten and the
                            // correlation is kept.
                            if (oldmres != null)
                            {
                                //remove old value
                                measresultstats.AddorDelResultType((int)oldmres.MRES_SampleNr, (int)oldmres.MRES_MeasurementNr, oldmres.MRES_ResultNr, oldmres.MRES_Result * oldmres.MRES_Correlation, ENStatisticModes.STATISTIC_MODE_DELETE, null, true);
                                // Statistics and SPC warnings are recalculated after the delete
                                // and again after the add, so each changed result causes two
                                // recalculations.
                                CalculateStatisticsAndVerifySPCWarnings();
                                // The old value is logged with the correlation applied, and the
                                // new value is logged as read from the database, without it.
                                Trace.WriteLine($@"Sample {oldmres.MRES_SampleNr}, measurement {oldmres.MRES_MeasurementNr}, result {oldmres.MRES_ResultNr}, value old {oldmres.MRES_Result * oldmres.MRES_Correlation}, value new {mres.MRES_Result}");

                                // update old value
                                oldmres.MRES_Result = mres.MRES_Result;
                                // oldmres is the instance held in _mresdict, so the assignment
                                // above has already updated the cached entry. This step adds its
                                // corrected value back to the statistics.
                                measresultstats.AddorDelResultType((int)oldmres.MRES_SampleNr, (int)oldmres.MRES_MeasurementNr, oldmres.MRES_ResultNr, oldmres.MRES_Result * oldmres.MRES_Correlation, ENStatisticModes.STATISTIC_MODE_ADD, null, true);
                                CalculateStatisticsAndVerifySPCWarnings();
                            }
                            else
                            {
                                //add mres

                                oldmres = mres;
                                // A result not seen before is cached by reference, so a later
                                // recalculation of the same measurement finds it and takes the
                                // replace path.
                                _mresdict.Add(idx, oldmres);
                                //apply measresult to stats
                                measresultstats.AddorDelResultType((int)mres.MRES_SampleNr, (int)mres.MRES_MeasurementNr, mres.MRES_ResultNr, mres.MRES_Result * mres.MRES_Correlation, ENStatisticModes.STATISTIC_MODE_ADD, null, true);
                                CalculateStatisticsAndVerifySPCWarnings();
                            }


                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions are handed to Utils.HandleException and not rethrown here.
                Utils.HandleException(ex);
            }

            finally
            {
                //update gui 
                this.Invoke(() =>
                {
                    try
                    {
                        // -1 means no selection. Reselection below needs both numbers above -1.
                        int measnr = -1;
                        int sampnr = -1;
                        // The grid selection is only checked for presence. When any row is
                        // selected, the numbers of the recalculated measurement passed in are
                        // used, so that measurement is the one reselected after the reload.
                        MEAS_Measurements sel = dbSamples.SelectedItem as MEAS_Measurements;
                        if (sel != null)
                        {
                            measnr = meas.MEAS_MeasurementNr;
                            sampnr = meas.MEAS_SampleNr;
                        }
                        // The reload rebuilds the measurements collection, so the old selection
                        // object is not reused. The row is found again by its numbers.
                        UnloadandReloadData(false);
                        if (sampnr > -1 && measnr > -1)
                        {
                            // A match needs both the sample and the measurement number. If the
                            // reloaded data no longer contains them, nothing is selected.
                            sel = measurements.FirstOrDefault(m => (m.MEAS_SampleNr == sampnr && m.MEAS_MeasurementNr == measnr));

                            if (sel != null)
                            {
                                SetSelectedMeasurement(sel);
                                ShowSelectedMeasurementInDataGrid();
                            }
                        }
                        else
                        {
                            // When no row was selected before the reload, the newest measurement
                            // is selected instead.
                            LoadLastMeasurement();
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });

            } //finally

        }



        //Also update this when there is a recalculation of a measurement
        private void UserControlMeasurementGraph_MeasurementHasBeenRecalculated(MEAS_Measurements measurement, IMeasurement imeasurement, EventArgs e)
        {
            try
            {
                // Same sequence as CalculateMeasurement, driven by the graph control's
                // recalculation event. Here the result number is cast to Decimal for
                // AddorDelResultType.
                if (imeasurement != null)
                {
                    Utils45.OperatorLogSend(this, "UserControlMeasurementGraph_MeasurementHasBeenRecalculated");
                    // set the method, needed dby imeasurement (in mgseaurement)
                    // and update the measurement observablecollection, with the current method>>we pass in the CurrentlySelectedMethod
                    imeasurement.Method.SyncDefinitionWithMethod(machineParameters.CurrentlySelectedMethod);
                    // IMeasurement: recalculate
                    imeasurement.Calculate(loadunscaledimages: true);
                    // update measurement in database
                    imeasurement.EndTime = DateTimeOffset.Now;
                    double corrfactor = repository.GetCorrelationFactor(measurement);

                    repository.UpdateMeasurement(imeasurement, measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr, corrfactor);
                    // also save results to disk. Sample nr and meas nr are only provided for info.
                    repository.MeasurementSaveDetails(imeasurement, machineParameters.ResultsDir, measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr);
                    // update measurement results in database
                    List<MRES_MeasurementResults> mreslist = repository.GetMeasurementResults(measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr);
                    if (mreslist != null)
                    {
                        foreach (MRES_MeasurementResults mres in mreslist)
                        {
                            MeasurementResultIndex idx = new MeasurementResultIndex(measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr, mres.MRES_ResultNr);
                            MRES_MeasurementResults oldmres = new MRES_MeasurementResults();
                            _mresdict.TryGetValue(idx, out oldmres);

                            // Same delete-then-add swap as in CalculateMeasurement. The cached
                            // entry keeps its correlation and receives the new result value.
                            if (oldmres != null)
                            {
                                //remove old value
                                measresultstats.AddorDelResultType((int)oldmres.MRES_SampleNr, (int)oldmres.MRES_MeasurementNr, (Decimal)oldmres.MRES_ResultNr, oldmres.MRES_Result * oldmres.MRES_Correlation, ENStatisticModes.STATISTIC_MODE_DELETE, null, true);
                                CalculateStatisticsAndVerifySPCWarnings();
                                Trace.WriteLine(string.Format($@"Sample {oldmres.MRES_SampleNr}, measurement {oldmres.MRES_MeasurementNr}, result {oldmres.MRES_ResultNr}, value old {oldmres.MRES_Result * oldmres.MRES_Correlation}, value new {mres.MRES_Result}"));

                                // update old value
                                oldmres.MRES_Result = mres.MRES_Result;
                                measresultstats.AddorDelResultType((int)oldmres.MRES_SampleNr, (int)oldmres.MRES_MeasurementNr, (Decimal)oldmres.MRES_ResultNr, oldmres.MRES_Result * oldmres.MRES_Correlation, ENStatisticModes.STATISTIC_MODE_ADD, null, true);
                                CalculateStatisticsAndVerifySPCWarnings();
                            }
                            else
                            {
                                //add mres

                                oldmres = mres;
                                _mresdict.Add(idx, oldmres);
                                //apply measresult to stats
                                measresultstats.AddorDelResultType((int)mres.MRES_SampleNr, (int)mres.MRES_MeasurementNr, (Decimal)mres.MRES_ResultNr, mres.MRES_Result * mres.MRES_Correlation, ENStatisticModes.STATISTIC_MODE_ADD, null, true);
                                CalculateStatisticsAndVerifySPCWarnings();
                            }


                        }
                    }

                }
            }//try
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

            finally
            {
                //update gui 
                this.Invoke(() =>
                {
                    try
                    {
                        int measnr = -1;
                        int sampnr = -1;
                        // Unlike CalculateMeasurement, this handler reselects the row that was
                        // selected in the grid, using that row's own sample and measurement
                        // numbers.
                        MEAS_Measurements sel = dbSamples.SelectedItem as MEAS_Measurements;
                        if (sel != null)
                        {
                            measnr = sel.MEAS_MeasurementNr;
                            sampnr = sel.MEAS_SampleNr;
                        }
                        UnloadandReloadData(false);
                        if (sampnr > -1 && measnr > -1)
                        {
                            sel = measurements.FirstOrDefault(m => (m.MEAS_SampleNr == sampnr && m.MEAS_MeasurementNr == measnr));

                            if (sel != null)
                            {
                                SetSelectedMeasurement(sel);
                                ShowSelectedMeasurementInDataGrid();
                            }
                        }
                        else
                        {
                            LoadLastMeasurement();
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });

            } //finally

        }

        /// <summary>
        /// Call this function when you switch testers (e.g put in a camera and load the corresponding settings).
        /// </summary>
        private void ClearViews()
        {
            //reset result dictionary
            _mresdict = null;
            // Both caches are null when passed on, so InitResultStatistics gets no result
            // dictionary and no result codes. LoadFromdatabase rebuilds both on the next load.
            resultcodes = null;
            //remove all local statistic data
            measresultstats.InitResultStatistics(resultcodes, _mresdict, dbSamples, this.machineParameters.CurrentlySelectedMethod, _tester.CurrentlyActiveSensorAssembly, true, _grrmode);//clear the statistic-table

        }

        /// <summary>
        /// Drops the current method, the SPC statistic parameters and the measurements collection.
        /// LoadMeasurements recreates the SPC parameters only if a method has been selected again.
        /// </summary>
        private void PrepareAutomationMeasurements()
        {
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction(nameof(PrepareAutomationMeasurements)));
            try
            {
                machineParameters.CurrentlySelectedMethod = null;
                spcstatisticparameters = null;
                measurements = null;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void LoadMeasurements()
        {
            // The counter is incremented and traced before the repository check, so it also counts
            // loads that return early.
            loadcounter++;
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction(nameof(LoadMeasurements)) + " load counter " + loadcounter);
            if (repository == null)
            {
                return;
            }
            try
            {
                // BeginInit groups the grid changes below. The finally makes sure EndInit runs
                // even when a step throws.
                dbSamples.BeginInit();
                spcstatisticparameters = null;
                IMethod method = machineParameters.CurrentlySelectedMethod;
                if (method != null)
                {
                    // SPC parameters are rebuilt from the selected method. Without a method they
                    // stay null.
                    spcstatisticparameters = new SPCParametersForStatistics(method);
                    List<TestResultDefinition> definitions = method.TestResultDefinitions;
                    if (definitions != null && definitions.Count > 0)
                    {
                        // The first result definition becomes the selected result type, and the
                        // current user's unit for it is applied. With no definitions, the combo
                        // box and resulttype keep their previous values.
                        comboResultTypes.DataContext = definitions;
                        comboResultTypes.SelectedIndex = 0;
                        TestResultDefinition firstdefinition = definitions.ElementAt(0);
                        if (firstdefinition != null)
                        {
                            resulttype = firstdefinition.TestResultType;
                            User user = machineParameters.CurrentUser;
                            if (user != null)
                            {
                                TestResultUnitSettings.SetUserUnitforTestResult(user, resulttype);
                            }
                        }
                    }
                }
                // The grid selection is cleared before the measurements collection is emptied and
                // refilled.
                dbSamples.SelectedIndex = -1;
                // This must run before InitMeasurementResultStats, which reads the _mresdict and
                // resultcodes filled here.
                LoadFromdatabase();
                _dvs_measurements.Source = measurements;
                LoadUserColumn();
                // The flag passed to GetLatestSampleNr is false in automation mode and true
                // otherwise.
                if (_automationmode)
                {
                    GetLatestSampleNr(false);
                }
                else
                {
                    GetLatestSampleNr(true);
                }
                LoadFormFields(false);
                DataGridLoadTestScreenSettings();
                LoadResultColumns();
                // ItemsSource is assigned only after the view source, the user column, the saved
                // grid settings and the result columns are in place.
                dbSamples.ItemsSource = _dvs_measurements.View;
                InitMeasurementResultStats();
                ShowStatisticsViews();
            }
            finally
            {
                dbSamples.EndInit();
            }
        }

        private string GetUserName()
        {
            // Returns a placeholder when there are no machine parameters or no current user.
            if (machineParameters != null)
            {
                User user = machineParameters.CurrentUser;
                if (user != null)
                {
                    return user.Name;
                }
            }
            return "<No user>";
        }

        private string GetMethodName()
        {
            // Returns a placeholder when there are no machine parameters or no selected method.
            if (machineParameters != null)
            {
                IMethod method = machineParameters.CurrentlySelectedMethod;
                if (method != null)
                {
                    return method.Name;
                }
            }
            return "<No method>";
        }

        private void FillResultDictionary(List<MRES_MeasurementResults> mresquery)
        {
            // A new dictionary is created before the null check, so a null query leaves an empty
            // dictionary rather than the previous contents.
            _mresdict = new Dictionary<MeasurementResultIndex, MRES_MeasurementResults>();
            if (mresquery == null)
            {
                return;
            }
            foreach (MRES_MeasurementResults mres in mresquery)
            {
                MeasurementResultIndex idx = new MeasurementResultIndex(mres.MRES_SampleNr, mres.MRES_MeasurementNr, mres.MRES_ResultNr);
                // Add throws on a repeated sample, measurement and result number. The exception
                // reaches LoadFromdatabase's catch, and the rest of that method is skipped.
                _mresdict.Add(idx, mres);
            }
        }

        private void LoadFromdatabase()
        {
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction(nameof(LoadFromdatabase)));
            try
            {
                // Results and measurements are both queried with the same Filter.
                FillResultDictionary(repository.GetMeasurementResultsForWhereClause(Filter));
                measurementquery = repository.GetMeasurementsForWhereClause(Filter);
                LoadMeasurementsBindingList(measurementquery);
                List<RCOD_Resultcodes> codes = repository.GetAllResultcodes();
                if (codes != null)
                {
                    resultcodes = new ObservableCollection<RCOD_Resultcodes>(codes);
                }
                // When the database returns no codes, an existing collection is kept. Only a null
                // one is replaced by an empty collection, so resultcodes is non-null after this
                // step.
                if (resultcodes == null)
                {
                    resultcodes = new ObservableCollection<RCOD_Resultcodes>();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void LoadMeasurementsBindingList(List<MEAS_Measurements> measlist)
        {
            // The collection is cleared and refilled in place rather than replaced. Adding to it
            // requires that it is not null.
            if (measurements != null && measurements.Count > 0)
            {
                measurements.Clear();
            }
            if (measlist != null)
            {
                foreach (MEAS_Measurements meas in measlist)
                {
                    measurements.Add(meas);
                }
                // The distinct list is refreshed only when AllSamples is set; otherwise
                // distinctmeasurements keeps its earlier value.
                // MeasurementDistinctEqualityComparer decides which rows count as equal.
                if (AllSamples)
                {
                    IEnumerable<MEAS_Measurements> distinct = measurements.Distinct(new MeasurementDistinctEqualityComparer());
                    distinctmeasurements = distinct.ToList();
                }
            }
        }

        private void InitMeasurementResultStats()
        {
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction(nameof(InitMeasurementResultStats)));
            // Statistics are rebuilt from the current result dictionary, result codes, grid,
            // method and sensor assembly. SPC warnings are checked right after.
            measresultstats.InitResultStatistics(resultcodes, _mresdict, dbSamples, machineParameters.CurrentlySelectedMethod, _tester.CurrentlyActiveSensorAssembly, true, _grrmode);
            CalculateStatisticsAndVerifySPCWarnings();
        }

        private void LoadLastMeasurement()
        {
            if (measurements != null && measurements.Count > 0)
            {
                List<MEAS_Measurements> measlist = measurements.ToList();
                if (measlist != null && measlist.Count > 0)
                {
                    try
                    {
                        // Newest means the highest sample number, then the highest measurement
                        // number. For example, rows (3,1), (3,2) and (2,5) select sample 3,
                        // measurement 2.
                        MEAS_Measurements last = measlist.OrderByDescending(m => m.MEAS_SampleNr).ThenByDescending(m => m.MEAS_MeasurementNr).ElementAt(0);
                        dbSamples.SelectedItem = last;
                        dbSamples.CurrentItem = last;
                        SetSelectedMeasurement(last);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
            }
        }

        private void ShowStatisticsViews()
        {
            // The images option is hidden in GRR mode and shown otherwise.
            if (_grrmode)
            {
                radionButtonShowImages.Visibility = Visibility.Collapsed;
            }
            else
            {
                radionButtonShowImages.Visibility = Visibility.Visible;
            }
            // With AllSamples, all four statistics and trend options are shown. Otherwise the
            // trend options are hidden, and statistics are shown only in GRR mode.
            if (AllSamples)
            {
                radioButtonShowStatistics.Visibility = Visibility.Visible;
                radioButtonShowSampleTrends.Visibility = Visibility.Visible;
                radioButtonShowGroupTrends.Visibility = Visibility.Visible;
                radioButtonShowMultiTrendGraphs.Visibility = Visibility.Visible;
            }
            else
            {
                if (_grrmode)
                {
                    radioButtonShowStatistics.Visibility = Visibility.Visible;
                }
                else
                {
                    radioButtonShowStatistics.Visibility = Visibility.Collapsed;
                }
                radioButtonShowSampleTrends.Visibility = Visibility.Collapsed;
                radioButtonShowGroupTrends.Visibility = Visibility.Collapsed;
                radioButtonShowMultiTrendGraphs.Visibility = Visibility.Collapsed;
            }
            if (IsMethodGradable())
            {
                radioButtonShowGradingTrends.Visibility = Visibility.Visible;
            }
            else
            {
                radioButtonShowGradingTrends.Visibility = Visibility.Collapsed;
            }
        }

        private bool IsMethodGradable()
        {
            return IsMethodGradable(machineParameters.CurrentlySelectedMethod);
        }

        private bool IsMethodGradable(IMethod method)
        {
            if (method != null)
            {
                // The method is looked up in the database by its number. It is gradable only when
                // that record has a result code group number above zero. A null method, a missing
                // record or a group number of 0 gives false.
                METH_Methods meth = repository.TryGetMethodByNumber(method.Nr);
                if (meth != null)
                {
                    if (meth.METH_ResultcodeGroupNr > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void PrepareTestResultUnboundProperties()
        {
            // Creates or resets one unbound item property per TestResultType value.
            Array resulttypes = Enum.GetValues(typeof(TestResultType));
            ObservableCollection<DataGridItemPropertyBase> itemproperties = _dvs_measurements.ItemProperties;
            if (itemproperties != null)
            {
                foreach (TestResultType trt in resulttypes)
                {
                    // The column number is the enum value plus one, so value 0 gives column 1 in
                    // constMeasResultColumnName. Convert.ToByte throws OverflowException if the
                    // sum exceeds 255.
                    byte colnr = Convert.ToByte((int)trt + 1);
                    string collname = string.Format(constMeasResultColumnName, colnr);
                    DataGridItemPropertyBase itemproperty = itemproperties.ToList().Find(p => p.Name == collname);
                    if (itemproperty == null)
                    {
                        // A missing property is created with tempresult_QueryValue supplying its
                        // values and MRES_MeasurementResultsComparer as its comparer.
                        itemproperty = UtilsXceed.GetColumnProperty(typeof(MRES_MeasurementResults), collname, new EventHandler<DataGridItemPropertyQueryValueEventArgs>(tempresult_QueryValue), new MRES_MeasurementResultsComparer());
                        // Distinct values are switched off for every result column here.
                        // PrepareColumn switches them on only for the columns it shows.
                        itemproperty.CalculateDistinctValues = false;
                        itemproperties.Add(itemproperty);
                    }
                    else
                    {
                        itemproperty.CalculateDistinctValues = false;
                    }
                    ColumnCollection columns = dbSamples.Columns;
                    if (columns != null)
                    {
                        ColumnBase column = columns.FirstOrDefault(c => c.FieldName == collname);
                        if (column != null)
                        {
                            // Every matching result column starts hidden and out of the column
                            // chooser until PrepareColumn shows it.
                            column.Visible = false;
                            column.ShowInColumnChooser = false;
                        }
                    }
                }
            }
        }

        private void PrepareColumn(TestResultType testResultType, string unit, DataTemplate template)
        {
            try
            {
                ColumnCollection columns = dbSamples.Columns;
                ObservableCollection<DataGridItemPropertyBase> itemproperties = _dvs_measurements.ItemProperties;
                // Nothing changes when the grid has no column collection or no template is passed.
                if (columns != null && template != null)
                {
                    // Uses the same numbering as PrepareTestResultUnboundProperties, so a result
                    // type maps to the same field name there and here.
                    byte colnr = Convert.ToByte((int)testResultType + 1);
                    string fieldname = string.Format(constMeasResultColumnName, colnr);
                    ColumnBase column = columns.FirstOrDefault(c => c.FieldName == fieldname);
                    if (column != null)
                    {
                        // The title is the text from TestResultType2a, a space and the unit.
                        string title = TestResultUtils.TestResultType2a(testResultType) + " " + unit;
                        column.Title = title;
                        column.Visible = true;
                        column.ShowInColumnChooser = false;
                    }
                    if (itemproperties != null)
                    {
                        DataGridItemPropertyBase itemproperty = itemproperties.ToList().Find(p => p.Name == fieldname);
                        if (itemproperty != null)
                        {
                            itemproperty.CalculateDistinctValues = true;
                        }
                    }
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // Only IndexOutOfRangeException is caught. Other exceptions, such as
                // OverflowException from Convert.ToByte, go to the caller.
                Utils.HandleException(ex);
            }
        }

        #endregion //Methods
    }
}
