/*
 * Manages sample records in the database: creating samples with or without an entry form, editing
 * a sample's form field values, looking samples up, reopening them, deleting them with their
 * measurements and results, and purging old samples together with their result files. Every
 * database access runs inside lock(syncObject), while the form dialogs are shown between two
 * locked sections, so the lock is not held while the user edits. Creating from a form prefills
 * each field from caller-supplied values, from the latest sample, or from the field's first item,
 * and shows the dialog only when some field is still unfilled. The new sample row is saved before
 * its SAMP_SampNr is used to key the sample field item rows and the caller's itemsdictionary
 * entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.XPath;
using WELRORA.CondorSigma.Properties;
using WELRORA.SPCDatabase;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using AutomationModel;
using WELRORA.SPCExportFormatter;

namespace WELRORA.CondorSigma
{
    internal partial class LINQtoEntities : ITesterRepository, IDisposable, INotifyPropertyChanged
    {
        // Access to overloads
        // ===========================================================================

        public SAMP_Samples CreateSamplewithForm(IMethod method, ITester tester, FORM_Forms form, Dictionary<int, Dictionary<int, string>> itemsdictionary,
            string filter, IDictionary<string, string> formItems, bool measurementwarning,bool autoscanBarcode, bool externalScanner)
        {
            // Trace logging of the method name happens only when the database activity switch is
            // set to verbose.
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("CreateSamplewithForm"));

            List<FIELD_Fields> fields = null;
            List<View_FIELD_FITM> fieldItems = new List<View_FIELD_FITM>();
            // Counts the fields whose value came from formItems; when it reaches the field count,
            // the dialog is skipped and the sample is accepted as is.
            int alreadyFilled = 0;

            SAMP_Samples latestSample = null;
            lock (syncObject)
            {
                fields = GetFieldsinForm(form.FORM_FormNr, true);
                
                // The prefill source depends on this setting: the latest sample for this form and
                // tester serial number, or else the latest closed sample matching the filter
                // clause, which is null when the filter is empty.
                if (machineParameters.AlwaysRetainLatestFormEntries)
                {
                    latestSample = GetLatestSampleForFormNr(form.FORM_FormNr, (tester == null ? null : tester.SerialNumber));
                }
                else
                {
                    latestSample = GetLatestClosedSampleForWhereClause(filter);
                }

                foreach (var field in fields)
                {
                    View_FIELD_FITM fieldItem = new View_FIELD_FITM();

                    SITM_SampleFieldItems sampleFieldItem = null;
                    // The field's first item is fetched for every field as the last fallback for
                    // the preselected item.
                    FITM_FieldItems fieldItem1 = GetFirstFieldItem(field.FIELD_FieldNr);

                    if (latestSample != null)
                    {
                        sampleFieldItem = GetSampleItemforSampleNrFieldNr(latestSample.SAMP_SampNr, field.FIELD_FieldNr);
                    }
                    bool valuefield=false;

                    if (formItems == null)
                    {
                        InitViewFieldItem(fieldItem, field);

                    }
                    else
                    {
                        string value;
                        // formItems is keyed by field name; a matched value is looked up or
                        // inserted as a field item so that it has an item number to store.
                        if (formItems.TryGetValue(field.FIELD_Name, out value))
                        {
                            FITM_FieldItems fitem = GetOrInsertFieldItem(field.FIELD_FieldNr, value);

                            fieldItem.FIELD_FieldNr = field.FIELD_FieldNr;
                            fieldItem.FIELD_Control = field.FIELD_Control;
                            fieldItem.FIELD_Name = field.FIELD_Name;
                            fieldItem.FIELD_InputMask = field.FIELD_InputMask;
                            fieldItem.FITM_ItemNr = fitem.FITM_ItemNr;
                            fieldItem.FITM_Value = value;
                            alreadyFilled += 1;
                            valuefield = true;
                        }
                        else
                        {
                            InitViewFieldItem(fieldItem, field);
                        }


                    }

                    // Code for combobox !!
                    if (!valuefield)
                    {
                        //Inicialice the combobox with the las used sample value
                        if (sampleFieldItem != null)
                        {
                            // Fields without a supplied value take the item stored in the latest
                            // sample, or else the field's first item; if neither exists, the item
                            // set by InitViewFieldItem stays.
                            fieldItem.FITM_ItemNr = sampleFieldItem.SITM_ItemNr;
                        }
                    
                        // Inicialice the combobox with the first item no value is stored at the latest sample and there's any item for the field
                        else if ((fieldItem1 != null))
                        {
                            fieldItem.FITM_ItemNr = fieldItem1.FITM_ItemNr;
                        }
                    }

                    fieldItems.Add(fieldItem);
                }
            }

            bool accepted = false;
            // Example: 4 fields with all 4 matched in formItems gives alreadyFilled 4, so there is
            // no dialog and the sample is accepted; with 3 matched, the dialog opens. A form with
            // no fields gives 0 < 0, which is false, so it is accepted without a dialog.
            if (fields != null && alreadyFilled < fields.Count())
            {
                // Built outside the lock so the modal dialog does not block other database callers
                // while the user edits fieldItems.
                WindowNewSample windowNewSample = new WindowNewSample(owner, form, fieldItems, latestSample, tester, measurementwarning,autoscanBarcode, externalScanner) { ShowInTaskbar = false, Title = form.FORM_Name + " <Create sample> " };

                windowNewSample.ShowDialog();
                // The result is read from the WindowNewSample type, not from the instance just
                // shown.
                accepted = WindowNewSample.ValueOk;
            }
            else
                accepted = true;

            if (accepted)
            {
                lock (syncObject)
                {
                    SAMP_Samples newSample = new SAMP_Samples();
                    newSample.SAMP_FormNr = form.FORM_FormNr;
                    
                    // Form-created samples are not auto-printed, unlike those from
                    // CreateSamplewithnoForm.
                    newSample.SAMP_AutoPrint = false;
                    newSample.SAMP_UserHistoryNr = UserGetHistoryNumber(machineParameters.CurrentUser);
                    newSample.SAMP_MethodHistoryNr = MethodGetHistoryNumber(method);
                    // A missing tester passes a null serial number to the setting lookup.
                    newSample.SAMP_TesterSettingNr = TryGetTesterSettingNrFromSerialNr(tester == null ? null : tester.SerialNumber);

                    Dictionary<int, string> innerfieldis = new Dictionary<int, string>();

                    // Saved at once so the new sample's SAMP_SampNr can be assigned to the field
                    // item rows below.
                    database.SAMP_Samples.AddObject(newSample);
                    database.SaveChanges();

                    // Save Entry Fields
                    foreach (View_FIELD_FITM item in fieldItems)
                    {
                        SITM_SampleFieldItems sampleFieldItem = new SITM_SampleFieldItems();
                        sampleFieldItem.SITM_SampleNr = newSample.SAMP_SampNr;
                        sampleFieldItem.SITM_ItemNr = item.FITM_ItemNr;
                        sampleFieldItem.SITM_FieldNr = item.FIELD_FieldNr;
                        database.SITM_SampleFieldItems.AddObject(sampleFieldItem);

                        // innerfieldis maps field number to item text for the caller; fields whose
                        // item is not found are left out, and Dictionary.Add throws if a field
                        // number repeats.
                        FITM_FieldItems fi = GetFieldItem(item.FIELD_FieldNr, item.FITM_ItemNr);
                        if (fi != null)
                            innerfieldis.Add(item.FIELD_FieldNr, fi.FITM_Value);
                    }


                    // The caller's dictionary is keyed by the new sample number; Add throws if
                    // that key is already present.
                    if (itemsdictionary != null)
                        itemsdictionary.Add(newSample.SAMP_SampNr, innerfieldis);

                    // Persists the SITM rows added in the loop.
                    SavePendingChanges();
                    return newSample;
                }
            }

            // Reached when the dialog was cancelled; nothing is written in that case.
            return null;
        }

        /// <summary>
        /// Loads the sample's stored item for each form field, lets the user edit them in the
        /// dialog, then writes the chosen item numbers back.
        /// </summary>
        public SAMP_Samples ChangeSampleWithForm(SAMP_Samples sample, FORM_Forms form, ITester tester, Dictionary<int, Dictionary<int, string>> itemsdictionary)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("ChangeSampleWithForm"));

            List<View_FIELD_FITM> fieldItems = new List<View_FIELD_FITM>();

            lock (syncObject)
            {

                List<FIELD_Fields> fields = GetFieldsinForm(form.FORM_FormNr, true);

                foreach (var element in fields)
                {
                    View_FIELD_FITM fieldItem = new View_FIELD_FITM();
                    SITM_SampleFieldItems fi = null;

                    fi = GetSampleItemforSampleNrFieldNr(sample.SAMP_SampNr, element.FIELD_FieldNr);

                    fieldItem.FIELD_FieldNr = element.FIELD_FieldNr;
                    fieldItem.FIELD_Control = element.FIELD_Control;
                    fieldItem.FIELD_Name = element.FIELD_Name;
                    fieldItem.FIELD_InputMask = element.FIELD_InputMask;
                
                    // -1 remains when the sample has no stored item and the field has no items at
                    // all.
                    fieldItem.FITM_ItemNr = -1; //temporal
                    fieldItem.FITM_Value = "";
                    if (fi != null)
                    {
                        fieldItem.FITM_ItemNr = fi.SITM_ItemNr;
                    }
                    else
                    {
                        // Fields added to the form after the sample was created fall back to the
                        // field's first item.
                        fieldItem.FIELD_FieldNr = element.FIELD_FieldNr;
                        FITM_FieldItems de = GetFirstFieldItem(element.FIELD_FieldNr);
                        if (de != null)
                            fieldItem.FITM_ItemNr = de.FITM_ItemNr;
                    }

                    fieldItems.Add(fieldItem);
                }
            }
            // The measurement warning, barcode autoscan and external scanner options are all off
            // in change mode.
            WindowNewSample windowNewSample = new WindowNewSample(owner, form, fieldItems, sample, tester, false, false, false);
            windowNewSample.ShowInTaskbar = false;
            windowNewSample.Title = form.FORM_Name + " <Change sample> ";
            windowNewSample.ShowDialog();

            if (WindowNewSample.ValueOk)
            {
                lock (syncObject)
                {
                    foreach (View_FIELD_FITM item in fieldItems)
                    {
                        // Updates an existing sample field row or adds a new one, saving after
                        // each field.
                        SITM_SampleFieldItems sampleFieldItem = GetSampleItemforSampleNrFieldNr(sample.SAMP_SampNr, item.FIELD_FieldNr);
                        
                        if (sampleFieldItem != null)
                        {
                            sampleFieldItem.SITM_SampleNr = sample.SAMP_SampNr;
                            sampleFieldItem.SITM_ItemNr = item.FITM_ItemNr;
                            sampleFieldItem.SITM_FieldNr = item.FIELD_FieldNr;
                            SavePendingChanges();
                        }
                        else
                        {
                            sampleFieldItem = new SITM_SampleFieldItems();
                            sampleFieldItem.SITM_SampleNr = sample.SAMP_SampNr;
                            sampleFieldItem.SITM_ItemNr = item.FITM_ItemNr;
                            sampleFieldItem.SITM_FieldNr = item.FIELD_FieldNr;
                            database.SITM_SampleFieldItems.AddObject(sampleFieldItem);
                            SavePendingChanges();
                        }
                    }
                }
                return sample;
            }

            // Returns null on cancel; the stored items are left as they were.
            return null;
        }

        public List<SAMP_Samples> GetAllSamples()
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetAllSamples"));

            lock (syncObject)
            {
                // Materializes the whole sample table inside the lock.
                return database.SAMP_Samples.ToList<SAMP_Samples>();
            }
        }

        public SAMP_Samples CreateSamplewithnoForm(IMethod method, string testerSerialNr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("CreateSamplewithnoForm"));

            lock (syncObject)
            {
                SAMP_Samples newSample = new SAMP_Samples();
                // Form number 0 marks a sample created without a form.
                newSample.SAMP_FormNr = 0;
                newSample.SAMP_UserHistoryNr = UserGetHistoryNumber(machineParameters.CurrentUser);
                newSample.SAMP_MethodHistoryNr = MethodGetHistoryNumber(method);
                newSample.SAMP_TesterSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr);
                newSample.SAMP_AutoPrint = true;
                // A method history number of 0 is stored as null.
                if (newSample.SAMP_MethodHistoryNr == 0)
                    newSample.SAMP_MethodHistoryNr = null;

                database.SAMP_Samples.AddObject(newSample);
                database.SaveChanges();
                return newSample;
            }
        }

        /// <summary>
        /// Returns whichever sample has the higher SAMP_SampNr, or the non-null one; on a tie
        /// sample1 wins. Example: 12 and 15 returns sample2.
        /// </summary>
        private SAMP_Samples LargestSampleNr(SAMP_Samples sample1, SAMP_Samples sample2)
        {
            if (sample1 == null && sample2 == null)
                return null;
            else if (sample1 != null && sample2 == null)
                return sample1;
            else if (sample2 != null && sample1 == null)
                return sample2;
            else if (sample1 != null && sample2 != null)
            {
                if (sample1.SAMP_SampNr < sample2.SAMP_SampNr)
                    return sample2;
                else
                    return sample1;
            }

            return null;
        }

        public SAMP_Samples GetLatestClosedSampleForWhereClause(string whereClause)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetLatestClosedSampleForWhereClause"));

            lock (syncObject)
            {
                // A null or empty clause yields no sample at all.
                if (String.IsNullOrEmpty(whereClause))
                    return null;
                else
                {
                    // The clause is spliced right after the SAMP_SampNr column, so it must
                    // continue that expression, for example with a comparison or an IN list.
                    // Closed means the end date is set, and the descending order puts the highest
                    // sample number first.
                    string queryString = string.Format("SELECT * FROM SAMP_Samples WHERE SAMP_Samples.SAMP_EndDate IS NOT NULL AND SAMP_Samples.SAMP_SampNr{0} ORDER BY SAMP_SampNr DESC", whereClause);
                    SAMP_Samples firstSample = database.ExecuteStoreQuery<SAMP_Samples>(queryString).FirstOrDefault();

                    if (firstSample != null)
                    {
                        // Only the number from the store query is used; the returned entity is
                        // fetched again through the SAMP_Samples set.
                        return TryGetSampleFromNr(firstSample.SAMP_SampNr);
                    }
                }
                return null;
            }
        }

        public SAMP_Samples TryGetSampleFromNr(int samplenr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("TryGetSampleFromNr"));

            lock (syncObject)
            {
                // Returns null when no sample has this number.
                return database.SAMP_Samples.Where(samp => samp.SAMP_SampNr == samplenr).FirstOrDefault();
            }
        }

        public List<SAMP_Samples> GetSamplesforMethodandForm(int methnr, int formnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetSamplesforMethodandForm"));

            lock (syncObject)
            {
                // Matches samples through their method history row to the method number; the inner
                // join leaves out samples with no method history.
                var joined = from samp in database.SAMP_Samples
                             join mhis in database.MHIS_MethodHistory on samp.SAMP_MethodHistoryNr equals mhis.MHIS_MethodHistoryNr
                             where (mhis.MHIS_MethodNr == methnr && samp.SAMP_FormNr == formnr)
                             select samp;

                return joined.ToList();
            }
        }

        public void DeleteSample(SAMP_Samples sample)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("DeleteSample"));

            lock (syncObject)
            {
                // Results are deleted before their measurement and measurements before the sample,
                // with a save after each stage, so child rows are removed before their parents.
                List<MEAS_Measurements> mmts = GetMeasurementsForSampleNr(sample.SAMP_SampNr);
                foreach (MEAS_Measurements mmt in mmts)
                {
                    var mmtresults = GetMeasurementResults(mmt.MEAS_SampleNr, mmt.MEAS_MeasurementNr);
                    foreach (var mmtresult in mmtresults)
                    {
                        database.DeleteObject(mmtresult);
                    }
                    SavePendingChanges();
                    database.DeleteObject(mmt);
                    SavePendingChanges();
                }

                database.DeleteObject(sample);
                SavePendingChanges();
            }
        }

        public void OpenSample(SAMP_Samples sample)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("OpenSample"));

            lock (syncObject)
            {
                // Clearing the end date and time reopens the sample, so
                // GetLatestClosedSampleForWhereClause no longer returns it.
                sample.SAMP_EndDate = null;
                sample.SAMP_EndTime = null;
                SavePendingChanges();
            }
        }

        public void SampleMaintenance(DateTimeOffset date)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("SampleMaintenance"));

            lock (syncObject)
            {
                try
                {
                    // Sample deletion

                    int intdate;
                    int inttime;
                    // Converts the cut-off into the integer date used by MEAS_EndDate; only the
                    // date part is compared below, and inttime is unused.
                    DatabaseSupport.DateTimeOffsettoIntDateIntTime(date, out intdate, out inttime);

                    System.Diagnostics.Trace.WriteLine(string.Format("Maintenance delete for samples with measurements older than: {0}", date.Date.ToString("yyyy-MM-dd HH:mm:ss")));

                    // A sample qualifies if any one of its measurements ended before the cut-off;
                    // samples with several such measurements appear once per match.
                    var DeleteCandidates = from samp in database.SAMP_Samples
                                           join meas in database.MEAS_Measurements on samp.SAMP_SampNr equals meas.MEAS_SampleNr
                                           where (meas.MEAS_EndDate < intdate)
                                           select samp;

                    System.Diagnostics.Trace.WriteLine(string.Format("{0} samples will be deleted", DeleteCandidates.Count()));

                    // Distinct removes repeated samples, and ToList materializes the query before
                    // any rows are deleted.
                    foreach (SAMP_Samples sample in DeleteCandidates.Distinct().ToList())
                    {
                        DeleteSample(sample);

                        // Delete the output files for this sample
                        string pattern = DeletePatternSample(sample.SAMP_SampNr);

                        // DeletePatternSample gives the file search pattern for this sample's
                        // output files in the results directory.
                        foreach (string filename in Directory.GetFiles(App.MachineParameters.ResultsDir, pattern))
                        {
                            // Attributes are reset to Normal so that read-only files can be
                            // deleted.
                            if ((File.GetAttributes(filename) & FileAttributes.Normal) != FileAttributes.Normal)
                                File.SetAttributes(filename, FileAttributes.Normal); // Unlock file for deletion if it was set to read only

                            File.Delete(filename);
                        }


                    }
                }
                catch (Exception e)
                {
                    // Any exception ends the whole run; samples and files already deleted stay
                    // deleted.
                    Utils.HandleException(e);
                    return;
                }
            }
        }

        public void TryGetDatesandTimesfromSampleNr(int sample_nr, out int? strdate, out int? strtime, out int? enddate, out int? endtime)
        {
            // Logs at the info level, not at the verbose level used by the other methods.
            if (tsDatabaseActivity.TraceInfo)
                LogSend(Utils45.GetNameOfCallingFunction("TryGetDatesandTimesfromSampleNr"));

            lock (syncObject)
            {
                // The outputs are set to null first so they are defined even when a query throws;
                // an unknown sample number leaves all four null.
                strdate = null;
                strtime = null;
                enddate = null;
                endtime = null;
                try
                {
                    // Each of the four values comes from its own query against the same sample
                    // number.
                    var result = database.SAMP_Samples.Where(samp => samp.SAMP_SampNr == sample_nr).Select(samp => samp.SAMP_StartDate);
                    strdate = result.FirstOrDefault();
                    var result2 = database.SAMP_Samples.Where(samp => samp.SAMP_SampNr == sample_nr).Select(samp => samp.SAMP_EndDate);
                    enddate = result2.FirstOrDefault();
                    var result3 = database.SAMP_Samples.Where(samp => samp.SAMP_SampNr == sample_nr).Select(samp => samp.SAMP_StartTime);
                    strtime = result3.FirstOrDefault();
                    var result4 = database.SAMP_Samples.Where(samp => samp.SAMP_SampNr == sample_nr).Select(samp => samp.SAMP_EndTime);
                    endtime = result4.FirstOrDefault();

                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
        }
    }
}
