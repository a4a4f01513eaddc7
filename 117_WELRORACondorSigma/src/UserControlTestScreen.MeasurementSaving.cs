/*
 * Saves a finished measurement and keeps the test screen's in-memory views in step with it; TRACE
 * is defined so the Trace.WriteLine diagnostics below are compiled in. SaveMeasurement checks the
 * method's SPC data, blocks rejected values, writes the row to the repository, may demand an
 * engineer unlock and a remark, and then grades it through PerformGrading. It deletes rejected
 * measurements again. Accepted ones join the bound measurements list, have their results recorded
 * in _mresdict (and optionally exported to SPC), and feed measresultstats. LimitNrOfMeasurements
 * and LimitNrOfSamples trim the list, _mresdict and measresultstats together so they keep
 * matching. The grid dbSamples is held in BeginInit/EndInit around this work and reselects
 * selectedmeas afterwards.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.CondorSigma.Properties;
using WELRORA.Statistics;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.DataGrid;
using WELRORA.Wpf.ControlLibrary;
using System.Windows.Threading;
using Microsoft.Win32;
using WELRORA.SharedClasses;
using Xceed.Wpf.DataGrid.Settings;

namespace WELRORA.CondorSigma
{
    public partial class UserControlTestScreen : UserControl, IUserControlWithAuthorisations, IUserControlWithPictureIcon, INotifyPropertyChanged, IAutomationContainerControl, IMeasurementCalculationProvider, IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
    {
        #region private methods

        /// <summary>
        /// Formats one result and hands the text to the exporter, doing nothing when either the
        /// formatter or the exporter is missing. The exported value is result times correlation,
        /// e.g. 2.0 × 1.05 = 2.1.
        /// </summary>
        private void ExportResult(IMeasurement measurement, int measurementNr, MRES_MeasurementResults result)
        {
            ISPCFormatter formatter = machineParameters.SpcFormatter;
            ISPCExporter exporter = machineParameters.SpcExporter;

            if (formatter == null || exporter == null)
            {
                return;
            }

            try
            {
                // Stays 0 when the user has no result code selected.
                int resultcode_index = 0;
                RCOD_Resultcodes resultcode = machineParameters.ResultCode;
                if (resultcode != null)
                {
                    resultcode_index = resultcode.RCOD_ResultcodeNr;
                }

                var sensorassembly = measurement.SensorAssembly;
                // Without a sensor assembly nothing is exported, since its MaxValue is part of the
                // formatted text.
                if (sensorassembly != null)
                {
                    // Pull methods are formatted as continuous mode.
                    bool continuous_mode = measurement.Method is IMethodPull;
                    string exportclipboard = formatter.Format(measurementNr, resultcode_index, result.MRES_Result * result.MRES_Correlation, sensorassembly.MaxValue, continuous_mode);
                    exporter.Export(exportclipboard);
                }
            }
            catch (CannotCalculateCpkException cpex)
            {
                // Cpk failures go to ReportError and all other exceptions go to HandleException;
                // neither escapes, so a failing export does not interrupt the caller's result
                // loop.
                WELRORA.UtilsManaged.Utils.ReportError(cpex, true);
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Adds the row only if no entry with the same sample and measurement number exists,
        /// creating the list on first use. Returns true only when it adds; null input returns
        /// false. Example: with (5,1) present, adding (5,1) returns false and (5,2) returns true.
        /// </summary>
        private bool AddToBindingListMeasurements(MEAS_Measurements meas)
        {
            if (meas == null)
            {
                return false;
            }

            if (measurements == null)
            {
                measurements = new AsyncBindingList<MEAS_Measurements>();
            }

            // ToList copies the binding list so List.Find can do a linear search over it.
            if (measurements.ToList().Find(m => m.MEAS_SampleNr == meas.MEAS_SampleNr && m.MEAS_MeasurementNr == meas.MEAS_MeasurementNr) == null)
            {
                this.measurements.Add(meas);
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Passes the measurement to each automation exporter, then loads its stored results. A
        /// result is recorded in _mresdict, keyed by sample, measurement and result number, only if
        /// that key is new. SPC export happens only for such new results and only when the
        /// ExportSPC setting is on, so a result is never exported twice.
        /// </summary>
        private void ProcessAllResults(IMeasurement measurement, int sampleNr, int measurementNr)
        {
            var settings = Settings.Default;

            var list = machineParameters.ExportAutomationResults;
            if (list != null)
            {
                foreach (IExportAutomationResult eaut in list)
                {
                    eaut.AddMeasurement(measurement);
                }
            }

            List<MRES_MeasurementResults> resultlist = repository.GetMeasurementResults(sampleNr, measurementNr);
            if (resultlist != null)
            {
                foreach (MRES_MeasurementResults result in resultlist)
                {
                    MRES_MeasurementResults t = null;
                    MeasurementResultIndex mresindex = new MeasurementResultIndex(result.MRES_SampleNr, result.MRES_MeasurementNr, result.MRES_ResultNr);
                    // The value in t is not used; TryGetValue only serves as the presence test.
                    if (!this._mresdict.TryGetValue(mresindex, out t))
                    {
                        this._mresdict.Add(mresindex, result);
                        if (settings.ExportSPC == true)
                        {
                            ExportResult(measurement, measurementNr, result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the logon dialog limited to non-operator users and repeats it while no user has
        /// logged on. Returns "Unlocked by : " plus the user's name, or null when the engineer list
        /// is null or an exception occurs.
        /// </summary>
        private string PerformBlockForOperators()
        {

            string resultstring = null;
            try
            {
                var engineers = repository.GetAllNonOperatorUsers();
                if (engineers != null)
                {
                    // Set global focus on this window.
                    engineerLoginBusy = true;
                    WindowLogonUser logondialog;

                    do
                    {
                        logondialog = new WindowLogonUser(Window.GetWindow(this), engineers);
                        logondialog.ShowDialog();
                    }
                    while (logondialog.CurrentUser == null);
                    logondialog.Close();
                    resultstring = "Unlocked by : " + logondialog.CurrentUser.Name;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // Reset in finally so the busy flag is cleared even when the dialog throws.
                engineerLoginBusy = false;
            }

            return resultstring;
        }

        /// <summary>
        /// Returns the saved database row, or null when the input is incomplete, the values are
        /// rejects, the repository save fails or an exception escapes. A row that grading rejected
        /// and deleted is still returned; the outcome is held in currentMeasurementAccepted.
        /// </summary>
        private MEAS_Measurements SaveMeasurement(IMeasurement measurement)
        {
            string funcname = WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("SaveMeasurement");

            // Each missing piece is logged through Trace with the sample number and returns null
            // before anything touches the database.
            if (measurement == null)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}(measurement is null)", funcname));
                return null;
            }

            string remark = null;

            var _method = measurement.Method;

            if (_method == null)
            {
                Trace.WriteLine(string.Format("{0}(measurement method is null, {1})", funcname, measurement.SampleNr));
                return null;
            }

            var _spcwarnings = _method.SPCWarnings;
            if (_spcwarnings == null)
            {
                Trace.WriteLine(string.Format("{0}(spcwarnings is null, {1})", funcname, measurement.SampleNr));
                return null;
            }

            var _definitions = _method.TestResultDefinitions;
            if (_definitions == null)
            {
                Trace.WriteLine(string.Format("{0}(definitions is null, {1})", funcname, measurement.SampleNr));
                return null;
            }

            var _testresults = measurement.TestResults;
            if (_testresults == null)
            {
                Trace.WriteLine(string.Format("{0}(results is null, {1})", funcname, measurement.SampleNr));
                return null;
            }

            try
            {
                string eventdescription = "";
                // The reject check runs before saving, so rejected values never reach the
                // repository. It sounds an alert, reports the description, marks the measurement
                // not accepted and resets the user's unit for the current result type.
                if (_spcwarnings.CheckIfValuesAreReject(_testresults, _method.ForceCorrelation, machineParameters.CurrentUser, out eventdescription))
                {
                    SystemSounds.Exclamation.Play();
                    Utils.ReportProgress(eventdescription);
                    currentMeasurementAccepted = false;
                    TestResultUnitSettings.SetUserUnitforTestResult(machineParameters.CurrentUser,resulttype);
                    return null;
                }
                
                // A null return means the repository did not store the measurement, so nothing
                // further is done.
                MEAS_Measurements meas = repository.MeasurementSave(measurement, null, _grrmode, _method.ForceCorrelation, true, null, null);
                if (meas == null)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("{0}(database measurement is null, {1})", WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("SaveMeasurement"), measurement.SampleNr));
                    return null;
                }

                // The correlation read from the saved row drives the remark and unlock checks,
                // whereas the reject check above used the method's ForceCorrelation.
                double correlation = repository.GetCorrelationFactor(meas);
                // eventdescription is overwritten here and used in the safety message below.
                bool remarkforce = _spcwarnings.CheckIfValuesForceRemark(_testresults, correlation, out eventdescription);
                if (_spcwarnings.CheckIfValuesUnlockByEngineer(_testresults, correlation))
                {
                    // The "Unlocked by" text becomes the remark and pre-fills the remark dialog
                    // when a remark is also forced.
                    remark = PerformBlockForOperators();
                }


                if (remarkforce == true)
                {
                    // Only ask for remark if forced
                    string safetymsg = "Forced by SPC Warning: " + eventdescription;
                    // The dialog reopens until a non-blank remark is given, read back from the
                    // static WindowRemark.Remark.
                    do
                    {
                        WindowRemark remarkdialog = new WindowRemark(Window.GetWindow(this), remark, WELRORA.CondorSigma.Resources.Title_measurement_remark, safetymsg,_tester);
                        remarkdialog.ShowDialog();
                        remark = WindowRemark.Remark;
                    }
                    while (string.IsNullOrWhiteSpace(remark));
                }

                string progress_msg = "";

                try
                {
                    // Defers grid updates while the bound list and selection change.
                    dbSamples.BeginInit();

                    meas.MEAS_Remark = remark;

                    // The remark is stored on both the database row and the in-memory measurement
                    // before the details are saved.
                    measurement.Remark = remark;

                    // Exported to repository, called before the PerformGrading
                    // Because sigma needs meta.xml file from repository for showing sample view in repotingstudio
                    repository.MeasurementSaveDetails(measurement, App.MachineParameters.ResultsDir, meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);

                    // PerformGrading decides acceptance; its result also gates pictures and
                    // statistics in the finally block.
                    currentMeasurementAccepted = PerformGrading(null, meas, measurement, true);
                    if (currentMeasurementAccepted)
                    {
                        // Only the first addition of a sample/measurement pair processes results,
                        // moves the selection and trims the limits.
                        if (AddToBindingListMeasurements(meas))
                        {
                            // Only process when added

                            ProcessAllResults(measurement, meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);

                            SetSelectedMeasurement(meas);

                            // Part 3: Limitation statistics WEG
                            if (MaxNrSamples.HasValue == true)
                            {
                                LimitNrOfSamples();
                            }

                            // Part 1: Limitation measurements from grid
                            if (MaxNrRecords.HasValue == true)
                            {
                                LimitNrOfMeasurements();
                            }






                        }
                    }
                    else
                    {
                        // IN case of repeatabiliy mode and the sample is being repeatdly measured, the sample should not be deleted from the database.
                        if (WorkSample != null && meas.MEAS_SampleNr == WorkSample.SAMP_SampNr)
                        {
                            // The second argument differs only by whether the measurement belongs
                            // to WorkSample.
                            repository.DeleteMeasurement(meas, true);
                        }
                        else
                        {
                            repository.DeleteMeasurement(meas, false);
                        }
                        progress_msg = "Grading action reject, measurement not saved!";
                    }
                    
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    // EndInit runs in finally so the grid leaves its init state even if grading or
                    // saving throws.
                    dbSamples.EndInit();
                    // Pictures and statistics run after EndInit and only for accepted
                    // measurements.
                    if (currentMeasurementAccepted == true)
                    {

                        
                        // For AOI methods the result picture is copied into the picture folder
                        // under the suggested name, overwriting any file of that name.
                        if (measurement.Method is IMethodAOI)
                        {
                            // Get picture name from AOI's
                            string picturename = WELRORA.CondorSigma.BaseMeasurement.SuggestFileNameHalconMeasurementPicture(measurement.SampleNr, measurement.SequenceNr);

                            // Copy halcon picture to picture folder
                            File.Copy("C:\\Users\\Public\\Documents\\WELRORA\\CondorSigma\\Halcon\\halconresult.png", Path.Combine(machineParameters.PictureDir, picturename), true);
                        }
                        // Adds this measurement's results to measresultstats and rechecks SPC
                        // warnings.
                        PerformStatistics(meas);
                    }

                    // Runs whether or not the measurement was accepted, so the grid always returns
                    // to selectedmeas.
                    ShowSelectedMeasurementInDataGrid();
                }

                // progress_msg stays empty unless grading rejected the measurement.
                Utils.ReportProgress(progress_msg);
                return meas;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// ShowSelectedMeasurementInDataGrid later uses the stored row; the numbers are kept
        /// alongside it.
        /// </summary>
        private void SetSelectedMeasurement(MEAS_Measurements meas)
        {
            selectedmeas.sampnr = meas.MEAS_SampleNr;
            selectedmeas.measnr = meas.MEAS_MeasurementNr;
            selectedmeas.measurement = meas;
        }

        /// <summary>
        /// With measurement set to null, ShowSelectedMeasurementInDataGrid leaves the grid's
        /// selection as it is.
        /// </summary>
        private void ClearSelectedMeasurement()
        {
            selectedmeas.sampnr = 0;
            selectedmeas.measnr = 0;
            selectedmeas.measurement = null;
        }

        private void ClearSelectedMeasurementInDataGid()
        {
            // Layout is updated before bringing nothing into view and clearing current and
            // selected item.
            dbSamples.UpdateLayout();
            dbSamples.BringItemIntoView(null);
            dbSamples.CurrentItem = null;
            dbSamples.SelectedItem = null;
        }

        private void SelectMeasurementInDataGrid(MEAS_Measurements meas)
        {
            // Layout is updated first, then the row is scrolled into view and made both current
            // and selected.
            dbSamples.UpdateLayout();
            dbSamples.BringItemIntoView(meas);
            dbSamples.CurrentItem = meas;
            dbSamples.SelectedItem = meas;
        }

        private void ShowSelectedMeasurementInDataGrid()
        {
            var item = selectedmeas.measurement;
            var row = this.dbSamples.SelectedItem as MEAS_Measurements;

            // Current and selected item are changed only when the stored row differs from the
            // grid's selection, which avoids needless reselection.
            if (item != null && (!item.Equals(row)))
            {
                dbSamples.CurrentItem = item;
                dbSamples.SelectedItem = item;
            }
            dbSamples.BringItemIntoView(item);
            dbSamples.UpdateLayout();
        }

        private void LimitNrOfMeasurements()
        {

            // When MaxNrRecords is null the lifted comparison is false and nothing is removed.
            // Only the oldest entry (index 0) is dropped, so calling this after each single add
            // holds the list at MaxNrRecords. Example: with limit 100 and 101 entries, one entry
            // goes.
            if (this.measurements.Count > MaxNrRecords)
            {
                var firstmeasurement = measurements[0];
                if (firstmeasurement != null)
                {
                    var resultlist = repository.GetMeasurementResults(firstmeasurement.MEAS_SampleNr, firstmeasurement.MEAS_MeasurementNr);
                    if (resultlist != null && resultlist.Count() > 0)
                    {
                        foreach (var mres in resultlist)
                        {
                            // Results leave the statistics with the same result × correlation
                            // value that PerformStatistics added, and leave _mresdict, so a later
                            // ProcessAllResults could record them again.
                            measresultstats.AddorDelResultType(mres.MRES_SampleNr, mres.MRES_MeasurementNr, mres.MRES_ResultNr, mres.MRES_Result * mres.MRES_Correlation, ENStatisticModes.delete);
                            MeasurementResultIndex mresindex = new MeasurementResultIndex(mres.MRES_SampleNr, mres.MRES_MeasurementNr, mres.MRES_ResultNr);
                            this._mresdict.Remove(mresindex);
                         
                        }

                    }
                }
                // The list entry is removed even when its results could not be loaded.
                measurements.RemoveAt(0);
            }
        }
        // Is only supported in combination with mres
        private void LimitNrOfSamples()
        {

            // Uses the statistic of the current resulttype. When it holds more sample categories
            // than MaxNrSamples, the lowest Category, used as the sample number, is dropped.
            // Example: limit 20 with categories 3 to 23 (21 samples) drops sample 3. Its results
            // leave the statistics and _mresdict first, then its measurements leave the list.
            if (this.measresultstats != null)
            {
                int resulttype_index = (int)this.resulttype;
                TestResultTypeStatistic trtstat = measresultstats.GetTestResultTypeStatistic((byte)resulttype_index);
                if (trtstat != null)
                {
                    var samp_stats_local = trtstat.samp_stats;
                    if (samp_stats_local != null)
                    {
                        if (samp_stats_local.Count > MaxNrSamples)
                        {
                            int snr = samp_stats_local.Min(s => (int)s.Category);
                            // A separate list is taken so the removals below do not alter the
                            // collection being enumerated.
                            List<MEAS_Measurements> mlist = this.measurements.ToList().FindAll(m => m.MEAS_SampleNr == snr);
                            foreach (MEAS_Measurements m in mlist)
                            {
                                List<MRES_MeasurementResults> resultlist = repository.GetMeasurementResults(m.MEAS_SampleNr, m.MEAS_MeasurementNr);
                                if (resultlist != null && resultlist.Count() > 0)
                                {
                                    foreach (MRES_MeasurementResults mres in resultlist)
                                    {
                                        measresultstats.AddorDelResultType(mres.MRES_SampleNr, mres.MRES_MeasurementNr, mres.MRES_ResultNr, mres.MRES_Result * mres.MRES_Correlation, ENStatisticModes.delete);
                                        MeasurementResultIndex mresindex = new MeasurementResultIndex(mres.MRES_SampleNr, mres.MRES_MeasurementNr, mres.MRES_ResultNr);
                                        this._mresdict.Remove(mresindex);
                                    }

                                }
                            }

                            // Remove items from query
                            foreach (MEAS_Measurements minfo in mlist)
                            {
                                this.measurements.Remove(minfo);
                            }
                            
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Returns true when either the selected result code or the SPC warnings signal failure. A
        /// percentage result code with action 2 fails when MEAS_Percentage is below RCOD_Threshold,
        /// e.g. 75 against 80. A non-percentage code fails whenever its action is 2, and no result
        /// code means no safety failure.
        /// </summary>
        private bool MeasurementHasFailed(IMeasurement measurement, MEAS_Measurements meas)
        {
            // Safety events
            bool safetyfail = false;
            bool spcfail = false;

            var resultcode = machineParameters.ResultCode; // Selected result code by user, e.g. TakeOff etc
            if (resultcode != null)
            {
                // If percentage criterium is required should also the percentage criterium be tested
                if (resultcode.RCOD_ResultcodePercentage == true)
                {
                    // Safety check events
                    if (resultcode.RCOD_ResultcodeAction == 2)
                    {
                        // Failed event
                        if (meas.MEAS_Percentage < resultcode.RCOD_Threshold)
                        {
                            safetyfail = true;
                        }
                    }
                }
                else
                {
                    // No percentage criterium required, only the fail action determines if safetyfail should occur
                    safetyfail = (resultcode.RCOD_ResultcodeAction == 2);
                }
            }           

       

            double correlation = repository.GetCorrelationFactor(meas);
           // The SPC check uses the currently selected method from machineParameters, not
           // measurement.Method.
           var _method = machineParameters.CurrentlySelectedMethod;
            if (_method != null)
            {
                var _spcwarnings = _method.SPCWarnings;
                if (_spcwarnings != null)
                {
                    spcfail = _spcwarnings.CheckIfValuesAreFail(measurement.TestResults, correlation);
                }
            }

            // Event failed
            if (safetyfail || spcfail)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds every stored result of the measurement, as result × correlation, to
        /// measresultstats. It then recalculates the statistics and checks SPC warnings, and any
        /// exception is handled here.
        /// </summary>
        private void PerformStatistics(MEAS_Measurements meas)
        {
            if (meas != null)
            {
                var resultlist = repository.GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);

                try
                {
                    foreach (MRES_MeasurementResults result in resultlist)
                    {
                        measresultstats.AddorDelResultType(result.MRES_SampleNr, result.MRES_MeasurementNr, result.MRES_ResultNr, result.MRES_Result * result.MRES_Correlation, ENStatisticModes.add);
                    }

                    CalculateStatisticsAndVerifySPCWarnings();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Returns true unless this is a new measurement on a method with automatic result codes.
        /// For such a measurement, running automation starts the value at false. Otherwise the SPC
        /// fail check decides, and the value stays true when the method has no SPC warnings. When
        /// there is no failure and the method names a result code, a match sets the machine's
        /// result code and the row's index, while a missing code returns true.
        /// </summary>
        private bool IsGradingRequired(bool newmeas, MEAS_Measurements meas, IMeasurement measresult, METH_Methods method, IMethod method_setting)
        {

            bool safetyfail = true;
            if (newmeas == true)
            {
                if (method.METH_AutoResultcode == true)
                {
                    double correlation = repository.GetCorrelationFactor(meas);

                    if (_tester.RunningAutomation == true)
                    {
                        // Don't search for result codes in recipes with automation 
                        safetyfail = false;
                    }
                    else
                    {
                        var _spcwarnings = method_setting.SPCWarnings;
                        if (_spcwarnings != null)
                        {
                            safetyfail = _spcwarnings.CheckIfValuesAreFail(measresult.TestResults, correlation);
                        }
                    }

                    // No failure
                    if (safetyfail == false)
                    {


                        // Check resultcode action
                        if (method.METH_ResultcodeIndex != null)
                        {
                            
                            // Looks up the method's result code index in a copy of the loaded
                            // result codes.
                            RCOD_Resultcodes rescod = resultcodes.ToList().Find(Predicates.ByResultcodeIndexNr(method.METH_ResultcodeIndex.Value));
                            if (rescod != null)
                            {
                                machineParameters.ResultCode = rescod;
                                meas.MEAS_ResultcodeIndex = rescod.RCOD_Index;
                            }
                            else
                            {
                                safetyfail = true;
                            }
                        }
                    }
                }
            }
            return safetyfail;
        }
       
        #endregion
    }
}
