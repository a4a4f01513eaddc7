/*
 * Runs measurements on the test screen and grades them. executeMeasurementMethodSafe drives the
 * tester through the pre-lifts and repeats of the selected method and passes each returned result
 * to ProcessMeasurementResult. PerformGrading works out the result code and percentage for a
 * measurement, opens the grading, percentage and remark dialogs when needed, saves the changes and
 * updates the running statistics. The sample helpers find the latest work sample, either for the
 * current method and form or, in GR&R mode, for the active sensor, and rebuild the sample panel
 * through QueueInvoke. DeleteMeasurement removes the selected measurements of open samples, along
 * with their results, from the result dictionary, the statistics and the repository. These methods
 * share state through machineParameters (the current result code and percentage), WorkSample, the
 * tester and measresultstats.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Threading;
using WELRORA.Measurements;
using WELRORA.ResultCodesCore;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCExport;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using Xceed.Wpf.DataGrid;
using Path = System.IO.Path;
using Xceed.Wpf.DataGrid.Views;
using Syncfusion.Windows.Chart;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
#pragma warning disable 04014

    /// <summary>
    /// Interaction logic for UserControlTestScreen.xaml
    /// </summary>
    public partial class UserControlTestScreen : UserControl, IUserControlWithAuthorisations, IUserControlWithPictureIcon,
                                                 INotifyPropertyChanged, IAutomationContainerControl, IMeasurementCalculationProvider,
                                                 IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
    {
        /// <summary>
        /// Returns false only when a new measurement is graded with a result code whose action is
        /// NO_SPC. Every other path returns true, including a null measurement, a closed or missing
        /// sample, a missing method history, method or result code group, and a caught exception. A
        /// null codenr means the code already stored on the measurement, or the automatic choice,
        /// is the starting point. A non-null codenr is a code number chosen within the method's
        /// result code group.
        /// </summary>
        private bool PerformGrading(byte? codenr, MEAS_Measurements meas, IMeasurement measresult, bool newmeas)
        {
            // With no measurement there is nothing to grade, so the caller is told to carry on
            // normally.
            if (meas == null)
                return true;

            try
            {
                // For a new measurement both variables refer to the same object. For an existing
                // one the stored entity is reloaded, and every later grading value is written to
                // both copies so they stay in step.
                var origmeas = meas;

                if (!newmeas)
                {
                    origmeas = repository.GetMeasurement(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
                }

                // Grading only applies to open samples. A sample with an end date is closed and is
                // left untouched, as is a measurement without a method history.
                var sample = repository.TryGetSampleFromNr(meas.MEAS_SampleNr);

                if (sample == null ||
                    sample.SAMP_EndDate != null ||
                    meas.MEAS_MethodHistoryNr == null)
                    return true;

                var mhis = repository.TryGetMethodHistoryFromHistorynr(meas.MEAS_MethodHistoryNr.Value);

                if (mhis == null)
                {
                    return true;
                }

                var meth = repository.GetMethodByNumber(mhis.MHIS_MethodNr);

                if (meth == null)
                {
                    return true;
                }

                var grp = repository.GetResultcodeGroup(meth.METH_ResultcodeGroupNr);

                if (grp == null)
                {
                    return true;
                }

                Utils.ReportProgress("Grading measurement");

                // Store resultcode group if it is not already stored
                var method = repository.GetMethodSetting(meth);
                // The cached result code is replaced only when the group changes. The percentage
                // is preset to 100 when the first code of the group needs a percentage that is not
                // autograded. For example, a code with a percentage and no autograde gets 100,
                // while a code with autograde, or with no percentage at all, gets null.
                if ((machineParameters.ResultCode == null) || (machineParameters.ResultCode.RCOD_ResultcodeGroupNr != grp.RCGR_ResultcodeGroupNr))
                {
                    machineParameters.ResultCode = repository.GetFirstResultcodeFromGroup(grp.RCGR_ResultcodeGroupNr);
                    if (machineParameters.ResultCode != null)
                        machineParameters.ResultcodePercentage = machineParameters.ResultCode.RCOD_ResultcodePercentage &&
                                                                 !machineParameters.ResultCode.RCOD_AutogradePercentage
                                                                     ? (byte?)100 // Assume grading percentage of 100%
                                                                     : null; // No percentage required
                }

                // These original values are compared at the end to decide whether anything has to
                // be saved and whether the statistics must be adjusted.
                var origresindex = meas.MEAS_ResultcodeIndex;
                var origgradeperc = meas.MEAS_Percentage;
                // set resultcode either because it is resulted from automatic grading or because the operator selected this on the
                // grading screen
                if (codenr == null)
                {
                    // With no code number given, the current code is taken from the index already
                    // stored on the measurement, so an existing grade is the starting point. If no
                    // code matches, Find returns null and that null becomes the current code.
                    if ((meas.MEAS_ResultcodeIndex != null) && (resultcodes != null))
                    {
                        var reslist = resultcodes.ToList();
                        if (reslist != null)
                        {
                            machineParameters.ResultCode = reslist.Find(Predicates.ByResultcodeIndexNr(meas.MEAS_ResultcodeIndex.Value));
                        }
                    }
                }
                else
                {
                    if (resultcodes != null)
                    {
                        var reslist = resultcodes.ToList();
                        if (reslist != null)
                        {
                            // The operator's code number is matched inside this method's group
                            // only. If it is not found, the previously cached code stays selected.
                            var selected = reslist.Find(Predicates.ByResultcodeGroupandCodeNr(grp.RCGR_ResultcodeGroupNr, codenr.Value));
                            if (selected != null)
                                machineParameters.ResultCode = selected;
                        }
                    }
                }

                // When grading is required, the dialog is shown unless quick grading is on and a
                // code number was already supplied. In that quick case the code is written
                // straight onto both copies.
                if (IsGradingRequired(newmeas, meas, measresult, meth, method))
                {
                    if (!machineParameters.QuickGrading || (codenr == null))
                    {
                        // The repetitive-test flag is saved and cleared while the grading dialog
                        // is open, and the finally block restores it even if the dialog throws.
                        // The joystick flag is only reset in the outer finally block at the end of
                        // the method.
                        var rfs = _tester.RunningRepetitiveTests;
                        joystickButtonsDisabledForTestScreen = true;
                        try
                        {
                            _tester.RunningRepetitiveTests = false;
                            var grade = new WindowGrading(Window.GetWindow(this),
                                                          grp,
                                                          resultcodes,
                                                          _tester,
                                                          meas,
                                                          measresult,
                                                          method,
                                                          resulttype,
                                                          newmeas);
                            // The modal dialog blocks until the operator closes it. Whatever it
                            // changes is picked up afterwards through machineParameters and the
                            // measurement objects passed in.
                            grade.ShowDialog();
                        }
                        finally
                        {
                            _tester.RunningRepetitiveTests = rfs;
                        }
                       
                        
                    }
                    else
                    {
                        // Quick grading skips the dialog and writes the cached code's index
                        // directly onto both the working and the stored measurement.
                        if (machineParameters.QuickGrading && (machineParameters.ResultCode != null))
                        {
                            meas.MEAS_ResultcodeIndex = machineParameters.ResultCode.RCOD_ResultcodeIndex;
                            origmeas.MEAS_ResultcodeIndex = machineParameters.ResultCode.RCOD_ResultcodeIndex;
                        }
                    }
                }
                else if (meth.METH_AutoResultcode)
                {
                    if (meth.METH_ResultcodeIndex != null &&
                        (machineParameters.ResultCode.RCOD_Index != meth.METH_ResultcodeIndex))
                    {
                        var rcod = repository.GetResultcodeByIndex(meth.METH_ResultcodeIndex.Value);
                        if (rcod != null)
                            machineParameters.ResultCode = rcod;
                    }
                }

                // Whatever code ended up selected is mirrored onto both copies, but only if it
                // differs from what is already stored.
                if (origmeas.MEAS_ResultcodeIndex != machineParameters.ResultCode.RCOD_Index)
                {
                    origmeas.MEAS_ResultcodeIndex = machineParameters.ResultCode.RCOD_Index;
                    meas.MEAS_ResultcodeIndex = machineParameters.ResultCode.RCOD_Index;
                }

                var rcode = machineParameters.ResultCode;
                // Codes that carry a percentage always end up with a non-null percentage. Codes
                // without one have any old percentage cleared in the else branch.
                if (rcode.RCOD_ResultcodePercentage)
                {
                    // After grading/save retrieve grading picture
                    if (rcode.RCOD_AutogradePercentage && (rcode.RCOD_AutogradeScript != null))
                    {
                        // For autograded percentages that have a script, the result picture left
                        // in machineParameters.HalconDir is copied into the picture directory. It
                        // gets a file name suggested from the sample and measurement numbers, and
                        // any existing file of that name is overwritten.
                        var halconcopy = Path.Combine(machineParameters.HalconDir, "halconresult.png");
                        if (File.Exists(halconcopy))
                        {
                            var halconnew = Path.Combine(machineParameters.PictureDir,
                                                         BaseMeasurement.SuggestFileNameHalconMeasurementPicture(meas.MEAS_SampleNr,
                                                                                                                 meas.MEAS_MeasurementNr));
                            File.Copy(halconcopy, halconnew, true);
                        }
                    }

                    var origpercentage = false;
                    // A null percentage means the code was picked manually and still needs a
                    // percentage. The value is defaulted to 100, the percentage window is shown,
                    // and the values are read back from machineParameters after the window closes.
                    if (machineParameters.ResultcodePercentage == null)
                    {
                        origpercentage = true;
                        machineParameters.ResultcodePercentage = 100;
                    }

                    origmeas.MEAS_Percentage = machineParameters.ResultcodePercentage;
                    meas.MEAS_Percentage = machineParameters.ResultcodePercentage;

                    // If resultcode with percentage is selected manually show the percentages to select
                    if (origpercentage)
                    {
                        joystickButtonsDisabledForTestScreen = true;
                        var perc = new WindowGradingPercentage(parentWindow, _tester);
                        perc.ShowDialog();
                        origmeas.MEAS_Percentage = machineParameters.ResultcodePercentage;
                        meas.MEAS_Percentage = machineParameters.ResultcodePercentage;
                    }

                }
                else
                {
                    // Codes without a percentage clear any percentage left over from an earlier
                    // grade.
                    origmeas.MEAS_Percentage = null;
                    meas.MEAS_Percentage = null;
                }

                // Result code actions run only for new measurements; regrading an existing one
                // never re-triggers them. DISABLE flags the measurement, NO_SPC returns false at
                // once and skips the save, the multi-select step and the view reload below, and
                // REMARK forces the remark dialog.
                if (newmeas)
                {
                    switch (machineParameters.ResultCode.RCOD_ResultcodeAction)
                    {
                        case (int)ResultcodeActions.DISABLE:
                            origmeas.MEAS_Disabled = true;
                            meas.MEAS_Disabled = true;
                            break;
                        case (int)ResultcodeActions.NO_SPC:
                            return false;
                        case (int)ResultcodeActions.REMARK:
                            joystickButtonsDisabledForTestScreen = true;
                            var discuss = new WindowRemark(parentWindow,
                                                           meas.MEAS_Remark,
                                                           CondorSigma.Resources.Title_measurement_remark,
                                                           "Forced by resultcode action for resultcode " + machineParameters.ResultCode.RCOD_ResultcodeDescription,
                                                           _tester);
                            discuss.ShowDialog();
                            // The remark is read from a static property on WindowRemark after the
                            // dialog closes. It is copied only when it differs from the stored
                            // remark.
                            if (origmeas.MEAS_Remark != WindowRemark.Remark)
                            {
                                origmeas.MEAS_Remark = WindowRemark.Remark;
                                meas.MEAS_Remark = WindowRemark.Remark;
                            }
                            break;
                    }
                }

                // Saving and statistics work happen only when the grade actually changed. For
                // example, an index change from 3 to 5, or a percentage change from 100 to 80,
                // triggers the save, while an unchanged grade skips all of it.
                if ((meas.MEAS_ResultcodeIndex != origresindex) ||
                   ((Int32?)meas.MEAS_Percentage != (Int32?)origgradeperc))
                {
                    Trace.WriteLine(String.Format("ResultcodeIndex = {0}", meas.MEAS_ResultcodeIndex));
                    if (meas.MEAS_Percentage != null)
                        Trace.WriteLine(string.Format("Grading percentage = {0}", meas.MEAS_Percentage));
                    // Store new grading result (done after already stored, but the 
                    // repaint and CalculateNewStatistics calls take place when appropriate.
                    repository.SavePendingChanges();

                    // Statistics are adjusted only for existing measurements that already had a
                    // code. New measurements and previously ungraded ones skip this block.
                    if ((resultcodes != null) && !newmeas && (origresindex != null))
                    {
                        // Adjust statistics if this measurement changes from a no SPC to a SPC type
                        // adjust also when it is changed from a non-disable to a disable type
                        // adjust when percentage has changed

                        var origrescod = resultcodes.ToList().Find(Predicates.ByResultcodeIndexNr(origresindex.Value));
                        if ((origrescod != null) && (machineParameters.ResultCode != null))
                        {
                            var origaction = origrescod.RCOD_ResultcodeAction;
                            var newaction = machineParameters.ResultCode.RCOD_ResultcodeAction;
                           
                            // The old and new codes and percentages are handed to the statistics
                            // object, which works out the difference itself.
                            measresultstats.ChangeGrading(meas, origrescod, machineParameters.ResultCode, origgradeperc, meas.MEAS_Percentage);
                            // The disabled flag is toggled only when the action moves into or out
                            // of DISABLE and the flag is not already in the target state. This
                            // keeps EnableMeasurement and DisableMeasurement calls from being
                            // repeated for the same state.
                            if ((origaction == (int)ResultcodeActions.DISABLE) &&
                                (newaction != (int)ResultcodeActions.DISABLE) &&
                                (meas.MEAS_Disabled))
                            {
                                meas.MEAS_Disabled = false;
                                measresultstats.EnableMeasurement(meas);
                            }

                            if ((newaction == (int)ResultcodeActions.DISABLE) &&
                                (origaction != (int)ResultcodeActions.DISABLE) &&
                                (!meas.MEAS_Disabled))
                            {
                                meas.MEAS_Disabled = true;
                                measresultstats.DisableMeasurement(meas);
                            }
                        }
                    }
                }

                // Offering to regrade the other selected rows happens only for existing
                // measurements with more than one row selected. The default answer is No.
                if (!newmeas && (dbSamples.SelectedItems.Count > 1) && (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
                    CondorSigma.Resources.Apply_resultcode_multiple_measurements_are_selected,
                    CondorSigma.Resources.Regrade_measurements,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.No)))
                {
                    var measlist = new List<MEAS_Measurements>();
                    // A selected measurement is kept only if its sample is still open and its old
                    // code is either missing or in the same group as the current code. For
                    // example, a row graded with a code from another group is skipped.
                    foreach (var obj in dbSamples.SelectedItems.AsQueryable())
                    {
                        // Samples may be closed, so query the sample of each selected measurement
                        var measitem = (MEAS_Measurements)obj;
                        var meassamp = repository.TryGetSampleFromNr(measitem.MEAS_SampleNr);
                        RCOD_Resultcodes oldcode = null;
                        if (measitem.MEAS_ResultcodeIndex != null)
                        {
                            oldcode = resultcodes.ToList().Find(Predicates.ByResultcodeIndexNr(measitem.MEAS_ResultcodeIndex.Value));
                        }
                        if ((meassamp != null) && (meassamp.SAMP_EndDate == null))
                        {
                            if (oldcode == null ||
                                (oldcode != null && oldcode.RCOD_ResultcodeGroupNr == machineParameters.ResultCode.RCOD_ResultcodeGroupNr))
                            {
                                measlist.Add(measitem);
                            }
                        }
                    }

                    // Each kept row gets the current code index and percentage. Statistics are
                    // updated only for rows whose old code could be found, since ChangeGrading
                    // needs that code.
                    foreach (var measitem in measlist)
                    {
                        RCOD_Resultcodes oldcode = null;
                        if (measitem.MEAS_ResultcodeIndex != null)
                        {
                            oldcode = resultcodes.ToList().Find(Predicates.ByResultcodeIndexNr(measitem.MEAS_ResultcodeIndex.Value));
                        }
                        var oldperc = measitem.MEAS_Percentage;
                        measitem.MEAS_ResultcodeIndex = machineParameters.ResultCode.RCOD_Index;
                        measitem.MEAS_Percentage = machineParameters.ResultcodePercentage;

                        if (oldcode != null)
                        {
                            // The measurement's percentage has already been overwritten above, so
                            // the old-percentage argument here is the value saved before that.
                            measresultstats.ChangeGrading(measitem, oldcode, machineParameters.ResultCode, oldperc, meas.MEAS_Percentage);
                        }
                    }
                    // One save commits the whole batch of regraded rows.
                    repository.SavePendingChanges();
                }
                // WindowGrading.Edited is a static flag. When it is set, the measurement list and
                // graph views are rebuilt from the repository.
                if (WindowGrading.Edited)
                {
                    ClearViews();
                    LoadMeasurements();
                    ReloadGraphViews();
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported and swallowed, so the method still returns true
                // afterwards.
                Utils.HandleException(e);
            }
            finally
            {
                // The joystick flag is cleared on every exit path, including the early returns
                // inside the try block.
                joystickButtonsDisabledForTestScreen = false;
            }
            return true;
        }

        /// <summary>
        /// Asks for confirmation, with wording for one or for several rows. Rows whose sample is
        /// closed get a warning each and are skipped. Every remaining measurement is reloaded, its
        /// results are removed from _mresdict and the statistics, and it is deleted and removed
        /// from the bound list. Afterwards the last remaining measurement and its statistics are
        /// shown, or the graph is cleared when none are left.
        /// </summary>
        private void DeleteMeasurement()
        {
            Utils45.LogFunctionCall(this);
            var selectedmeasurements = new List<MEAS_Measurements>();
            try
            {
                if (dbSamples.SelectedItems.Count > 0)
                {
					string question;
					string title = CondorSigma.Resources.Delete_measurements;
                    if (dbSamples.SelectedItems.Count == 1)
					{
						question = CondorSigma.Resources.Do_you_wish_to_delete_the_currently_selected_measurement;
					}
					else
					{
						question = CondorSigma.Resources.Delete_measurement_multiple_measurements_are_selected;
					}
					if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
						question,
						title,
						MessageBoxButton.YesNo,
						MessageBoxImage.Question,
						MessageBoxResult.No))
                    {
                        foreach (var obj in dbSamples.SelectedItems)
                        {
                            var measurement = (MEAS_Measurements)obj;

                            // Test if the parent sample of the measurement to be deleted is still open
                            var msample = repository.TryGetSampleFromNr(measurement.MEAS_SampleNr);
                            if ((msample != null) && (msample.SAMP_EndDate == null))
                                selectedmeasurements.Add(measurement);
                            else
                                Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
                                                                 string.Format(CondorSigma.Resources.F1_Sample_is_locked_measurement_can_not_be_deleted, msample.SAMP_SampNr),
                                                                 CondorSigma.Resources.Sample_is_locked,
                                                                 MessageBoxButton.OK,
                                                                 MessageBoxImage.Warning,
                                                                 MessageBoxResult.OK);
                        }

                        try
                        {
                            // BeginInit and EndInit bracket the batch so the grid is not refreshed
                            // for every removal. EndInit sits in finally so the grid never stays
                            // in its init state after a failure.
                            dbSamples.BeginInit();
                            foreach (var meas in selectedmeasurements)
                            {
                                // Each row is reloaded by sample and measurement number. If it is
                                // no longer stored, it is skipped and stays in the bound
                                // collection.
                                var actmeas = repository.GetMeasurement(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
                                if (actmeas != null)
                                {
                                    foreach (var result in repository.GetMeasurementResults(actmeas.MEAS_SampleNr, actmeas.MEAS_MeasurementNr))
                                    {
                                        var mrindex = new MeasurementResultIndex(result.MRES_SampleNr,
                                                                                 result.MRES_MeasurementNr,
                                                                                 result.MRES_ResultNr);
                                        _mresdict.Remove(mrindex);
                                        // The value passed to the statistics is the result
                                        // multiplied by its correlation; for example, 12.5 and
                                        // 1.02 give 12.75.
                                        measresultstats.AddorDelResultType(result.MRES_SampleNr,
                                                                           result.MRES_MeasurementNr,
                                                                           result.MRES_ResultNr,
                                                                           result.MRES_Result * result.MRES_Correlation,
                                                                           ENStatisticModes.NORMAL,
                                                                           null,
                                                                           true);
                                    }

                                    // The second argument of DeleteMeasurement is true only when
                                    // the measurement belongs to the current work sample.
                                    if ((WorkSample != null) &&
                                        (actmeas.MEAS_SampleNr == WorkSample.SAMP_SampNr))
                                    {
                                        repository.DeleteMeasurement(actmeas, true);
                                    }
                                    else
                                    {
                                        repository.DeleteMeasurement(actmeas, false);
                                    }
                                    measurements.Remove(meas);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Utils.HandleException(e);
                        }
                        finally
                        {
                            dbSamples.EndInit();
                        }

                        // The selection is cleared before the last measurement is reloaded, so the
                        // statistics and SPC warnings are recalculated for the remaining rows
                        // only.
                        ClearSelectedMeasurement();
                        if (measurements.Count > 0)
                        {
                            LoadLastMeasurement();
                            ShowSelectedMeasurementInDataGrid();
                            CalculateStatisticsAndVerifySPCWarnings();
                        }
                        else
                        {
                            groupGraphView.Content = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }      

        /// <summary>
        /// Rereads the start and end dates and times of the given sample from the repository, by
        /// sample number, into the same instance and returns it. Null values from the repository
        /// overwrite the existing fields. NewSample uses it after CloseSample so the work sample
        /// shows its new end date.
        /// </summary>
        private static SAMP_Samples GetSampleDateTime(SAMP_Samples sample)
        {
            int? y, t, ye, s;
            App.MachineParameters.repository.TryGetDatesandTimesfromSampleNr(sample.SAMP_SampNr, out y, out t, out ye, out s);
            sample.SAMP_StartDate = y;
            sample.SAMP_StartTime = t;
            sample.SAMP_EndDate = ye;
            sample.SAMP_EndTime = s;
            return sample;
        }

        /// <summary>
        /// mustBeOpen selects the repository query that returns only open samples. When the sensor
        /// assembly, the sensor or the selected method is missing, WorkSample keeps its previous
        /// value.
        /// </summary>
        private void GetLatestSampleNr(bool mustBeOpen)
        {
            try
            {
                // Without a tester the serial number is null and is passed through to the
                // repository query as null.
                var serial = _tester == null ? null : _tester.SerialNumber;
                var meth = machineParameters.CurrentlySelectedMethod;
                // In GR&R mode the sample is found by the active sensor's serial number; otherwise
                // it is found by the current method number and FormNr. Both queries also take the
                // tester serial.
                if (_grrmode)
                {
                    var asmb = _tester.CurrentlyActiveSensorAssembly;
                    if (asmb != null)
                    {
                        var sens = asmb.Sensor;
                        if (sens != null)
                        {
                            WorkSample = mustBeOpen ? repository.GetLatestOpenSampleforGRR(sens.SerialNumber, serial) : repository.GetLatestSampleforGRR(sens.SerialNumber, serial);
                        }
                    }
                }
                else
                {
                    if (meth != null)
                    {
                        WorkSample = mustBeOpen ? repository.GetLatestOpenSampleforMethodandForm(meth.Nr, FormNr, serial) : repository.GetLatestSampleforMethodandForm(meth.Nr, FormNr, serial);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
            // The panel update is queued via QueueInvoke and runs even after a failed lookup, so
            // it shows whatever WorkSample holds at that point.
            this.QueueInvoke(() =>
            {
                try
                {
                    if (WorkSample != null)
                    {
                        groupSampleData.Content = new UserControlSampleData(WorkSample,
                                                                            _grrmode,
                                                                            this); ;
                    }
                    else
                    {
                        groupSampleData.Content = null;
                    }
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            });
        }

        /// <summary>
        /// Makes WorkSample follow the sample of an automation measurement. The repository is
        /// queried and the panel rebuilt only when there is no work sample yet or the sample number
        /// differs, so consecutive measurements of the same sample do not recreate the panel.
        /// </summary>
        private void GetLatestAutomationSampleNr(MEAS_Measurements meas)
        {
            bool changed = false;
            try
            {
                if (WorkSample == null)
                {
                    // If the lookup returns null, changed is still true and the queued update
                    // clears the panel.
                    WorkSample = this.repository.TryGetSampleFromNr(meas.MEAS_SampleNr);
                    changed = true;
                }
                else
                {
                    if (WorkSample.SAMP_SampNr != meas.MEAS_SampleNr)
                    {
                        WorkSample = this.repository.TryGetSampleFromNr(meas.MEAS_SampleNr);
                        changed = true;
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
            if (changed)
            {
                this.QueueInvoke(() =>
                {
                    try
                    {
                        if (WorkSample != null)
                        {
                            groupSampleData.Content = new UserControlSampleData(WorkSample,
                                                                                _grrmode,
                                                                                this);
                        }
                        else
                        {
                            groupSampleData.Content = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e);
                    }
                });
            }            
        }

        /// <summary>
        /// The latest open sample is looked up first. With closeprevious set and an open sample
        /// found, the operator is asked to close it, and answering No returns without creating
        /// anything. Answering Yes closes the sample, refreshes its dates and then creates the new
        /// sample. With closeprevious false, an existing open sample stays open and a new one is
        /// created anyway.
        /// </summary>
        private void NewSample(bool closeprevious = true)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                GetLatestSampleNr(true);

                if (closeprevious && (WorkSample != null))
                {
                    if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
                                             string.Format(CondorSigma.Resources.F1_Should_the_sample_with_sample_number_be_closed, WorkSample.SAMP_SampNr),
                                             CondorSigma.Resources.Close_sample,
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Question,
                                             MessageBoxResult.Yes))
                        return;
                    CloseSample(WorkSample);
                    WorkSample = GetSampleDateTime(WorkSample);
                }
                CreateNewSample(false);
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }
        /// <summary>
        /// Runs the selected method nrofprelifts + NrOfRepeats times on the tester. Joysticks are
        /// disabled and the tester is marked as running repetitive tests for the whole run. The
        /// finally block always restores joysticks and clears the repetitive, busy and abort flags,
        /// whether the run ends normally, is aborted or throws.
        /// </summary>
        private void executeMeasurementMethodSafe()
        {

			try
			{
                // The flag comes from the current user, is false when no user is logged in, and is
                // passed unchanged to every ExecMethod call.
                var isxyztec = false;
                var user = machineParameters.CurrentUser;
                if (user != null)
                {
                    isxyztec = user.IsWelroraUser();
                }

                // Read the last selected method number for display
                if (machineParameters.CurrentlySelectedMethod == null)
                {
                    // With no method selected yet, the method is derived from the active sensor
                    // assembly. The lookup takes GR&R mode into account; if it still yields
                    // nothing, only a trace line is written.
                    var asmb = _tester.CurrentlyActiveSensorAssembly;
                    if (asmb != null)
                    {
                        machineParameters.CurrentlySelectedMethod = repository.GetMethodForSensorAssembly(asmb, _grrmode);
                    }
                }
                var meth = machineParameters.CurrentlySelectedMethod;
                if (meth != null)
                {
                    // Housekeeping runs once before the run starts: the log file is rotated if it
                    // is older than an hour, and garbage is collected.
                    Utils.StartNewLogfileIfOlderThen(TimeSpan.FromHours(1));
                    Utils.CollectGarbage();

                    // Get camera state
                    ICameraApi cam = null;
                    // A camera is used only when video recording is enabled. A missing camera
                    // assignment is treated as an expected exception, and the run continues
                    // without video.
                    if (machineParameters.RecordVideoOfEachTest)
                    {
                        try
                        {
                            cam = _tester.CameraFromStagePosition(StagePosition.MEASURE);
                            if (cam != null) cam.Activate();
                        }
                        catch (NoCameraAssignedException e)
                        {
                            Utils.HandleExpectedException(e, false);
                        }
                    }

                    // Calibration mode is switched off for measuring. The calibration filter is
                    // switched on only in GR&R mode and off otherwise, and the tester is called
                    // only when the state actually has to change.
                    if (_tester.CalibrationModeActive)
                    {
                        _tester.EnableCalibrationMode(false);
                    }

                    if (_grrmode)
                    {
                        if (!_tester.CalibrationFilterActive) _tester.EnableCalibrationFilter(true);
                    }
                    else
                    {
                        if (_tester.CalibrationFilterActive) _tester.EnableCalibrationFilter(false);
                    }


                    // Optionally record video while doing measurement if a camera is assigned and the 'record video' check box is on
                    var currentvideo = System.IO.Path.Combine(App.MachineParameters.PictureDir, "currentVideo.wmv");

                    // Perform the number of (repeated) lifts as required by the method, including the prelifts
                    _tester.RunningRepetitiveTests = true;
                    TestNr = 0;
                    // For example, 2 pre-lifts and 5 repeats run TestNr 0 to 6. In GR&R mode
                    // TestNr 0 and 1 are the pre-lifts, and TestNr 2 to 6 are measured.
                    while (TestNr < nrofprelifts + NrOfRepeats)
                    {
                        try
                        {
                            var stopwatch = new Stopwatch();
                            stopwatch.Start();
                            _tester.EnableJoysticks(false, false);
                            // The external stop trigger is checked before every test except the
                            // first, so at least one test always starts.
                            if (TestNr != 0)
                            {
                                if (externalStopTriggerApplied())
                                {
                                    Utils.ReportProgress("Stopped further execution because of external trigger");
                                    break;
                                }
                            }
                            Utils.ReportProgress(String.Format("Performing test {0:D2} of {1}", 1 + TestNr, NrOfRepeats));
                            // Pre-lifts only do work for calibration methods. Init is called once,
                            // at TestNr 0, and the results are not stored. For other methods the
                            // iteration does nothing except advance the counter.
                            if (_grrmode && (TestNr < nrofprelifts))
                            {
                                if (meth is IMethodCalibration)
                                {
                                    if (TestNr == 0)
                                    {
                                        // Initialise the (only) calibration measurement including the prelifts
                                        (meth as IMethodCalibration).Init();
                                    }
                                    _tester.ExecMethod(meth, true, false, isxyztec);

                                    Utils.ReportProgress("Pre-lift, GR&R measurement is not stored");
                                }
                            }
                            else
                            {
                                // Start position for the next measurement will be the TAP position. In RAW coordinates to prevent navigation events to be fired.
                                _tester.GetPositionRaw(true);

                                // Record video
                                if (cam != null)
                                    cam.StartRecordingVideo(currentvideo);

                                // A null result means nothing is stored for this test.
                                // ProcessMeasurementResult runs only when a result comes back.
                                var measresult = _tester.ExecMethod(meth, isxyztec); // Do it!

                                if (cam != null)
                                    cam.StopRecordingVideo();

                                if (measresult != null)
                                {
                                    ProcessMeasurementResult(measresult);

                                    // currentMeasurementAccepted is read right after
                                    // ProcessMeasurementResult has handled the result, and only
                                    // accepted measurements get their video renamed and their test
                                    // time traced.
                                    if (currentMeasurementAccepted)
                                    {
                                        // Store video name with measurement
                                        if (cam != null)
                                        {
                                            var videoname = BaseMeasurement.SuggestFileName(machineParameters.PictureDir,
                                                                                            selectedmeas.sampnr,
                                                                                            selectedmeas.measnr,
                                                                                            ".wmv");
                                            // Any existing file with the target name is deleted
                                            // first, because File.Move throws when the destination
                                            // already exists.
                                            File.Delete(videoname);
                                            File.Move(currentvideo, videoname);
                                        }
                                        Utils.ReportProgress("Test finished, measurement stored");
                                        stopwatch.Stop();
                                        Trace.WriteLine("Test time: " + stopwatch.ElapsedMilliseconds + " ms");
                                    }
                                }
                                else Utils.ReportProgress("Test finished, measurement not stored");

                                // Auto replace runs after every measured test, whether or not the
                                // measurement was stored, but not after pre-lifts.
                                PerformAutoReplace(meth);
                            }

                            // An abort ends the loop unless the setting allows the repetition to
                            // continue. In that case the remaining tests are still run.
                            if (_tester.AbortInProgress && !Properties.Settings.Default.ContinueRepetitionTestWhenAborted)
                                break;


                        }
                        catch (WELRORAApplicationException ex)
                        {
                            // Application exceptions are caught per test. A listed type lets the
                            // loop go on with the next TestNr; any other type is rethrown to the
                            // outer catch blocks, which end the run.
                            if (!ExceptionShouldBeCaught(ex))
                                throw; // Rethrow, to be caught by the code later on
                        }
                        TestNr++;
                    }


                    if (cam != null)
                    {
                        cam.DeActivate();
                    }   
                }
                else Trace.WriteLine("No method selected!");
			}
			catch (AbortedException ex)
			{
				Utils.ReportError(ex, true);
                Utils.ReportProgress(String.Format("Test aborted ({0})", ex.Message));
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
                Utils.ReportProgress(String.Format("Test aborted ({0})", ex.Message));
            }
            finally
            {
                // Restoring the tester runs inside its own try block, so MachineBusy and
                // AbortInProgress are cleared even if re-enabling the joysticks throws.
                try
                {
                    _tester.RunningRepetitiveTests = false;

                    // Enable joysticks
                    _tester.EnableJoysticks(true, false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                _tester.MachineBusy = false;
                _tester.AbortInProgress = false;
            }

        }

        /// <summary>
        /// Returns true only when ContinueRepetitionTestWhenAborted is enabled and the exception's
        /// type name is one of the three listed. For example, ClampIndexFailureException gives true
        /// with the setting on and false with it off. Matching uses the simple type name, so a
        /// subclass with a different name is not matched.
        /// </summary>
        private bool ExceptionShouldBeCaught(WELRORAApplicationException ex)
        {
            if (!Properties.Settings.Default.ContinueRepetitionTestWhenAborted)
                return false;

            var exceptionTypeName = ex.GetType().Name;
            Trace.WriteLine(string.Format("{0} = {1}", nameof(exceptionTypeName), exceptionTypeName));

            // Exception types that signal to perform another single test
            foreach (var typeName in new[]
            {
                                         nameof(ShearHeightClampingException),
                                         nameof(ClampIndexFailureException),
                                         nameof(ApplicationTimeoutException)
                                     })
            {
                if (exceptionTypeName == typeName)
                    return true;
            }

            return false;
        }
        
    }
}
