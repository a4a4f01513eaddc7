/*
 * Manages result code groups and SPC samples in the database: it copies, lists and deletes result
 * code groups, creates samples with a form, without a form or for GRR, stores form field items,
 * opens and closes samples, and deletes old samples together with their measurements and result
 * files. Most database work runs inside a lock on the shared syncObject around the single
 * _dataContext, and most methods send the calling function's name to the log first when verbose
 * tracing is on. New samples are added, saved, detached and then read back by their number, so
 * callers receive a freshly loaded entity. The TRACE define keeps the Trace.WriteLine calls in
 * this file compiled in.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CondorSigma;
using WELRORA.Statistics;


namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// This parttial class contains all specific functions that are used by Sigma
    /// </summary>
    public partial class CollectedDatabaseFunctions : SharedClasses.ISPCDataProviderInterface, ISupportsGetOverView
    {

            /// <summary>
            /// Only the description is carried over, with "-copy" appended; for example "Leak
            /// tests" becomes "Leak tests-copy". No other property of the source group is copied,
            /// and the returned group is the new entity still held by the context.
            /// </summary>
            public SPCDatabase.RCGR_ResultcodeGroups CopyResultcodeGroup(SPCDatabase.RCGR_ResultcodeGroups rcgr)
        {
            // If tsDatabaseActivity is null the null-coalescing yields false, so nothing is
            // logged; the same guard opens most methods below.
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            WELRORA.SPCDatabase.RCGR_ResultcodeGroups NewResultcodeGroup = new SPCDatabase.RCGR_ResultcodeGroups();

            lock (syncObject)
            {
                // The group is added to the context before its description is set; because the
                // context already tracks it, the later assignment is still written by
                // SavePendingChanges.
                _dataContext.AddObject("RCGR_ResultcodeGroups", NewResultcodeGroup);
                NewResultcodeGroup.RCGR_ResultcodeGroupDescription = rcgr.RCGR_ResultcodeGroupDescription + "-copy";

                SavePendingChanges();

            }

            return NewResultcodeGroup;
        }

        public List<SPCDatabase.RCGR_ResultcodeGroups> GetAllResultcodeGroups()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // ToList runs the query while the lock is held, so the returned list is complete
                // and no database read happens after the lock is released.
                return _dataContext.RCGR_ResultcodeGroups.ToList();

            }
        }

        public void DeleteResultcodeGroup(WELRORA.SPCDatabase.RCGR_ResultcodeGroups rcgr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                try
                {
                    // The delete and the save share one try block, so an UpdateException raised by
                    // the save is caught here and passed to Utils.HandleException instead of
                    // reaching the caller directly.
                    _dataContext.DeleteObject(rcgr);
                    SavePendingChanges();
                }
                catch (System.Data.Entity.Core.UpdateException ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        #region ISupportsGetOverView

        /// <summary>
        /// Locking is delegated to _dataContext.LockSample using the sample number; nothing is
        /// saved here, and CloseSPCSample saves straight after calling this.
        /// </summary>
        public void CloseSample(SAMP_Samples sample)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                _dataContext.LockSample(sample.SAMP_SampNr);
            }
        }

        /// <summary>
        /// Only samples that are SAMP_Samples entities are closed; any other ISPCSample
        /// implementation passes through without any change.
        /// </summary>
        public void CloseSPCSample(WELRORA.SharedClasses.ISPCSample sample)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {

                var dbsample = sample as SAMP_Samples;
                if (dbsample != null)
                {
                    
                    // Order matters: the sample is locked and saved first, then its end date and
                    // time are filled from the last measurement and saved a second time, and only
                    // then is the sample object told to refresh itself.
                    CloseSample(dbsample);
                    SavePendingChanges();
                    int? date;
                    int? time;
                    int? timelastmeas;
                    int? datelastmeas;
                    // Only the date and time of the last measurement are used; the start date and
                    // time that are also returned are ignored.
                    TryGetDatesandTimesfromSampleNr(dbsample.SAMP_SampNr, out date, out time, out datelastmeas, out timelastmeas);
                    dbsample.SAMP_EndDate = datelastmeas;
                    dbsample.SAMP_EndTime =  timelastmeas;
                    SavePendingChanges();
                    sample.UpdateAfterOpenOrCloseSample();
                }
            }
        }



        public int GetLastSampleNrInDatabase()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // Max over an empty set of non-nullable sample numbers would throw, so an empty
                // table is answered with 0 before the Max query runs.
                if (_dataContext.SAMP_Samples.Count() == 0)
                {
                    return 0;
                }
                else
                {
                    return (from s in _dataContext.SAMP_Samples select s.SAMP_SampNr).Max();
                }
            }
        }
        #endregion

        #region ISupportsGetOverView GRR.

        /// <summary>
        /// Create GRR sample
        /// </summary>
        /// <param name="calmethod"> The calibration method </param>
        public SPCDatabase.SAMP_Samples CreateGRRSample(IMethodCalibration calmethod, ISensorAssembly assembly, SharedClasses.ITester tester, string filter, bool measurementwarning)
        {
            // Returns null when the calibration method yields no set point. Otherwise the
            // comparison value is the set point multiplied by the sensor conversion unit, for
            // example 2.5 × 1000 = 2500. A GRR sample has form number 0 and no method history, and
            // it is linked to the sensor history instead.
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            double? setpvalue;
            double sensconvunit;
            string samplevalueremark;
            calmethod.GetSetPointValue(tester, out setpvalue,out sensconvunit,out samplevalueremark);
            if (setpvalue.HasValue)
            {
                SPCDatabase.SAMP_Samples sample = new SPCDatabase.SAMP_Samples
                {
                    SAMP_FormNr = 0,
                    SAMP_ComparisonValue = setpvalue.Value * sensconvunit,
                    SAMP_Remark = samplevalueremark,
                    SAMP_UserHistoryNr = UserGetHistoryNumber(_databaseFunctionalityParameters.CurrentUser),
                    SAMP_MethodHistoryNr = null,
                    SAMP_SensorHistoryNr = SensorGetHistoryNumber(assembly),
                    SAMP_TesterSettingNr = TryGetTesterSettingNrFromSerialNr(tester.SerialNumber),
                    SAMP_AutoPrint = true

                };

                lock (syncObject)
                {

                    // The sample is saved so it gets its number, then detached; TryGetSampleFromNr
                    // then loads it again from the context by that number and returns that entity.
                    _dataContext.AddObject("SAMP_Samples", sample);
                    _dataContext.SaveChanges();
                    _dataContext.Detach(sample);

                    return (TryGetSampleFromNr(sample.SampleNr));
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates an ISPCSample for GRR 
        /// </summary>
        /// <param name="methodCalibration">Current MethodCalibration</param>
        /// <param name="sensorAssembly">Current sensor assembly</param>
        /// <param name="tester">Current test setup</param>
        public WELRORA.SharedClasses.ISPCSample CreateSPCSampleGrr(IMethodCalibration methodCalibration, ISensorAssembly sensorAssembly, SharedClasses.ITester tester)
        {
            // Passes a null filter and false for the measurement warning to CreateGRRSample, so
            // this also returns null when no set point is available.
            return CreateGRRSample(methodCalibration, sensorAssembly, tester, null, false);
        }

        /// <summary>
        /// Initializes a view field item with the values of the given field, without an item value
        /// </summary>
        /// <param name="item">the view field item to initialize</param>
        /// <param name="field">the field to take the values from</param>
        private static void InitViewFieldItem(View_FIELD_FITM item, FIELD_Fields field)
        {
            item.FIELD_FieldNr = field.FIELD_FieldNr;
            item.FIELD_Control = field.FIELD_Control;
            item.FIELD_Name = field.FIELD_Name;
            item.FIELD_InputMask = field.FIELD_InputMask;
            // A field item built here keeps item number -1 and an empty value unless
            // CreateSPCSampleWithForm finds a matching stored item and overwrites both.
            item.FITM_ItemNr = -1; //no value yet
            item.FITM_Value = "";
        }

        /// <summary>
        /// Store meta data from a file in the Form fields as metadata for a sample
        /// </summary>
        /// <param name="metadata"> A dictionary containing Name(key) Value (Values) pairs of the metadata</param>
        /// <returns>A dictionary of field numbers and field item numbers, or null if no metadata is given</returns>
        public Dictionary<int, int> StoreMetadataToFormValues(IDictionary<string, string> metadata)
        {
            // Each metadata name becomes a field, created if it is not present yet, and each value
            // becomes an item of that field. The result maps field number to item number and can
            // be passed as formValues to CreateSPCSampleWithForm. Dictionary.Add throws if two
            // names give the same field number. This method takes no lock itself.
            if (metadata == null)
            {
                return null;
            }
            Trace.WriteLine("Start translating meta data dictionary <string,string> => field number, field item number dictionary <int,int>");
            Dictionary<int, int> formvalues = new Dictionary<int, int>();
            foreach (KeyValuePair<string, string> kvp in metadata)
            {
                var field = GetOrInsertField(kvp.Key);
                var fnr = field.FieldNr;
                var fitm = GetOrInsertFieldItem(fnr, kvp.Value);
                formvalues.Add(fnr, fitm.FITM_ItemNr);
                Trace.WriteLine(string.Format("Field name '{0}' with field number '{1}' has item value '{2}' and item number {3}", kvp.Key, fnr, kvp.Value, fitm.FITM_ItemNr));
                
            }

            return formvalues;
        }

        /// <summary>
        /// Creates an SPCSample with a form in the database
        /// </summary>
        /// <param name="method"> Method of the newly created sample</param>
        /// <param name="testerSerialNr">Serial number of the test setup</param>
        /// <param name="form">Form of the newly created sample</param>
        /// <param name="formValues">Dictionary containing numbers of fields and the chosen item values</param>
        /// <returns>the newly created SPCsample, null if it fails</returns>
        public SharedClasses.ISPCSample CreateSPCSampleWithForm(IMethod method, string testerSerialNr, WELRORA.SharedClasses.ISPCForms form, Dictionary<int, int> formValues)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            // Builds one view item for each form field that appears in formValues. It then saves
            // the sample, adds a sample field item row for each view item, saves again, reloads
            // the sample by its number and copies its form fields onto it.
            List<View_FIELD_FITM> sampleFormValues = new List<View_FIELD_FITM>();
            lock (syncObject)
            {
                // opening form
                var formfields = GetFieldsinForm(form.FormNr, true);
                // checking every field we see if the field is in the form values. We insert it if found!
                if (!Utils.IsNullOrEmpty(formValues))
                {
                    // Fields of the form that have no entry in formValues get no sample field
                    // item. With null or empty formValues the sample is created with only its form
                    // number.
                    foreach (var field in formfields)
                    {
                        View_FIELD_FITM fitmviewitem = new View_FIELD_FITM();

                        var fnr = field.FIELD_FieldNr;
                        var anyFieldItem = GetFirstFieldItem(fnr);
                        if (formValues.ContainsKey(fnr))
                        {

                            InitViewFieldItem(fitmviewitem, field);
                            var fitmitem = GetFieldItem(fitmviewitem.FIELD_FieldNr, formValues[fnr]);
                            if (fitmitem != null)
                            {
                                Trace.WriteLine("Fill field with name '" + field.Name + " with the value '" + fitmitem.FITM_Value + "'");
                                fitmviewitem.FITM_ItemNr = fitmitem.FITM_ItemNr;
                                fitmviewitem.FITM_Value = fitmitem.FITM_Value;
                            }
                            // The view item is added even when no matching stored item is found;
                            // in that case it keeps item number -1 from InitViewFieldItem.
                            sampleFormValues.Add(fitmviewitem);
                        }
                    }
                }
                var newsample = new SPCDatabase.SAMP_Samples
                {
                    SAMP_FormNr = form.FormNr,
                    SAMP_AutoPrint = false,
                    SAMP_UserHistoryNr = UserGetHistoryNumber(_databaseFunctionalityParameters.CurrentUser),
                    SAMP_MethodHistoryNr = MethodGetHistoryNumber(method),
                    SAMP_TesterSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr)
                };
                Dictionary<int, string> fieldValues = new Dictionary<int, string>();

                // SaveChanges runs before the sample field items are created, because each item
                // takes its SITM_SampleNr from newsample.SAMP_SampNr.
                _dataContext.AddObject("SAMP_Samples", newsample);
                _dataContext.SaveChanges();
                foreach (var formValue in sampleFormValues)
                {
                    SITM_SampleFieldItems item = new SPCDatabase.SITM_SampleFieldItems
                    {
                        SITM_SampleNr = newsample.SAMP_SampNr,
                        SITM_ItemNr = formValue.FITM_ItemNr,
                        SITM_FieldNr = formValue.FIELD_FieldNr
                    };
                    _dataContext.AddObject("SITM_SampleFieldItems", item);
                    var fitm = GetFieldItem(formValue.FIELD_FieldNr, formValue.FITM_ItemNr);
                    if (fitm != null)
                    {
                        fieldValues.Add(formValue.FIELD_FieldNr, fitm.FITM_Value);
                        // update formvalues so we can ensure we use the database also
                        formValues[formValue.FIELD_FieldNr] = formValue.FITM_ItemNr;
                    }
                }
                SavePendingChanges();

                // After the sample is detached, it is read back by number and its form fields are
                // attached to that reloaded entity, which is what the caller receives.
                _dataContext.Detach(newsample);
                var dbsample = TryGetSampleFromNr(newsample.SampleNr);
                SetSampleFieldsForSample(dbsample);
                return dbsample;
            }

        }
        /// <summary>
        /// For each field number in formValues, this updates the sample's existing field item or
        /// inserts a new one, then saves all changes at once. Fields not listed in formValues keep
        /// their items. A null formValues throws when the loop starts.
        /// </summary>
        public void EditSPCSampleWithForm(WELRORA.SharedClasses.ISPCSample sample, WELRORA.SharedClasses.ISPCForms form, Dictionary<int, int> formValues)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                foreach (var kvp in formValues)
                {
                    var sampleitem = GetSampleItemforSampleNrFieldNr(sample.SampleNr, kvp.Key);
                    if (sampleitem == null)
                    {
                        sampleitem = new SITM_SampleFieldItems
                        {
                            SITM_SampleNr = sample.SampleNr,
                            SITM_FieldNr = kvp.Key,
                        };
                        _dataContext.AddObject("SITM_SampleFieldItems", sampleitem);
                    }
                    // formValues[kvp.Key] is the same value as kvp.Value. The item number is set
                    // on both the existing rows and the newly added rows.
                    sampleitem.SITM_ItemNr = formValues[kvp.Key];
                }
                SavePendingChanges();

            }
        }



        /// <summary>
        /// Appends the stored form field values to the sample's SPCSampleFormFields and then asks
        /// the sample to apply them. A null or empty result leaves the sample untouched.
        /// </summary>
        private void SetSampleFieldsForSample(WELRORA.SharedClasses.ISPCSample sample)
        {
            var sampleFormValues = GetSampleFieldsForSample(sample);
            if (sampleFormValues?.Count > 0)
            {

                foreach (var value in sampleFormValues)
                {
                    sample.SPCSampleFormFields.Add(value);
                }
                sample.SetSampleFormFields();

            }
        }

        public List<SPCDatabase.SAMP_Samples> GetAllSamples()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                return _dataContext.SAMP_Samples.ToList();
            }

        }

        public IList<WELRORA.SharedClasses.ISPCSample> GetAllSPCSamples()
        {
            // Each SAMP_Samples entity is cast to ISPCSample, so the list has the same order and
            // count as GetAllSamples.
            return GetAllSamples().Cast<WELRORA.SharedClasses.ISPCSample>().ToList();
        }

        /// <summary>
        /// Creates a new SPC sample without a form
        /// </summary>
        /// <param name="method">Method with normally the sensor values</param>
        /// <param name="testerSerialNr">Serial number of the test setup</param>
        /// <returns>newly generated sample</returns>
        public WELRORA.SharedClasses.ISPCSample CreateSPCSampleWithoutForm(WELRORA.CondorSigma.IMethod method, string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // A sample without a form has form number 0 and automatic printing turned on, like
                // the GRR samples.
                var newsample = new SPCDatabase.SAMP_Samples
                {
                    SAMP_FormNr = 0,
                    SAMP_UserHistoryNr = UserGetHistoryNumber(_databaseFunctionalityParameters.CurrentUser),
                    SAMP_MethodHistoryNr = MethodGetHistoryNumber(method),
                    SAMP_TesterSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr),
                    SAMP_AutoPrint = true
                };
                //Sqlite do not like it to use 0 value! So we make it null here.
                if (newsample.SAMP_MethodHistoryNr == 0)
                    newsample.SAMP_MethodHistoryNr = null;

                _dataContext.AddObject("SAMP_Samples", newsample);
                _dataContext.SaveChanges();
                _dataContext.Detach(newsample);

                // The new sample is saved, detached and read back by the number the save gave it.
                return TryGetSPCSampleFromNr(newsample.SampleNr);
            }
        }

        /// <summary>
        /// Returns whichever sample has the higher SAMP_SampNr, for example 12 when given 7 and 12.
        /// On equal numbers it returns sample1, with one null it returns the other sample, and with
        /// both null it returns null.
        /// </summary>
        private SPCDatabase.SAMP_Samples LargestSampleNr(SPCDatabase.SAMP_Samples sample1, SPCDatabase.SAMP_Samples sample2)
        {
            if (sample1 == null && sample2 == null) return null;

            if (sample1 != null && sample2 == null) return sample1;
            if (sample2 != null && sample1 == null) return sample2;

            if (sample1 != null && sample2 != null)
            {
                if (sample1.SAMP_SampNr < sample2.SAMP_SampNr)
                {
                    return sample2;
                }
                return sample1;

            }
            return null;
        }
        /// <summary>
        /// Find the sample with largest sampleNr for a given Method
        /// </summary>
        /// <param name="methodnr"></param>
        public SPCDatabase.SAMP_Samples GetLatestSampleforMethod(int methodnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                // The inner join on method history leaves out samples whose SAMP_MethodHistoryNr
                // is null, such as GRR samples. Because of the descending order, FirstOrDefault
                // gives the highest sample number of the method across all its histories, or null
                // when there is none.
                var query = from samp in _dataContext.SAMP_Samples
                            join mhis in _dataContext.MHIS_MethodHistory
                                on samp.SAMP_MethodHistoryNr equals mhis.MHIS_MethodHistoryNr
                            orderby samp.SAMP_SampNr descending
                            where mhis.MHIS_MethodNr == methodnr
                            select samp;
                return query.FirstOrDefault();
            }
        }

        #endregion
        

        #region filtering the methods and sensors for SPC

        /// <summary>
        /// These three public methods only pass their arguments on to the matching sample lookups
        /// and return the result as ISPCSample.
        /// </summary>
        public SharedClasses.ISPCSample GetLatestOpenSPCSampleforMethodandForm(int methodnr, int formnr, string testerSerialNr)
        {
            return GetLatestOpenSampleforMethodandForm(methodnr, formnr, testerSerialNr);
        }

        public SharedClasses.ISPCSample GetLatestSPCSampleforGRR(string sensorSerialnumber, string testerSerialNr)
        {
            return GetLatestSampleforGRR(sensorSerialnumber, testerSerialNr);
        }

        public WELRORA.SharedClasses.ISPCSample GetLatestOpenSPCSampleforGRR(string sensorSerialnumber, string testerSerialNr)
        {
            return GetLatestOpenSampleforGRR(sensorSerialnumber, testerSerialNr);
        }
        #endregion

        #region Functions within only this library; such as maintenance.

        public SAMP_Samples TryGetSampleFromNr(int samplenr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            lock (syncObject)
            {
                var query = from samp in _dataContext.SAMP_Samples
                            where samp.SAMP_SampNr == samplenr
                            select samp;
                // Returns null when no sample has this number.
                return query.FirstOrDefault();
            }
        }

        /// <summary>
        /// Reopening clears the end date and time that CloseSPCSample set from the last
        /// measurement, then saves and lets the sample refresh itself. Samples that are not
        /// SAMP_Samples entities are left unchanged.
        /// </summary>
        public void OpenSPCSample(WELRORA.SharedClasses.ISPCSample sample)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                var dbsample = sample as SAMP_Samples;
                if (dbsample != null)
                {
                    dbsample.SAMP_EndDate = null;
                    dbsample.SAMP_EndTime = null;
                    SavePendingChanges();
                    sample.UpdateAfterOpenOrCloseSample();
                }
            }
        }

        /// <summary>
        /// Deletes samples with measurements older than a given date, together with their result files
        /// </summary>
        /// <param name="date"> The date limit for deleting samples from the database</param>
        public void SampleMaintenance(DateTimeOffset date)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }

            int intdate = 0;
            int inttime = 0;
            // Only the integer date is used below. A sample qualifies when any of its measurements
            // has an end date strictly before that day, so measurements that end on the given day
            // itself do not make a sample eligible.
            UtilsSQLServer.DateTimeConversions.DateTimeOffsettoIntDateIntTime(date, out intdate, out inttime);
            // Because date.Date is formatted, the time part in this message always shows 00:00:00.
            Trace.WriteLine(String.Format("Maintenance delete for samples with measurements older than: {0}", date.Date.ToString("yyyy-MM-dd HH:mm:ss")));

            lock (syncObject)
            {
                try
                {

                    var query = from samp in _dataContext.SAMP_Samples

                            join meas in _dataContext.MEAS_Measurements
                            on samp.SAMP_SampNr equals meas.MEAS_SampleNr

                            where meas.MEAS_EndDate < intdate

                            select samp;

                    // This counts join rows, not distinct samples, so a sample with three old
                    // measurements adds three to the logged number.
                    Trace.WriteLine((String.Format("{0} samples will be deleted", query.Count())));

                    // The join gives a sample once per old measurement, so the list is made
                    // distinct and read in full before saving. Each sample is deleted with its
                    // measurements, their positions and results, and saved before its result
                    // files are removed.
                    foreach (var selection in query.Distinct().ToList())
                    {
                        int sampleNr = selection.SAMP_SampNr;
                        // Rows are marked for deletion in this order: measurement positions, then
                        // each measurement's results, then the measurement, and last the sample
                        // itself. They are all written by one save per sample.
                        foreach (MRPO_MeasurementPositions position in _dataContext.MRPO_MeasurementPositions.Where(mpos => mpos.MRPO_SampleNr == sampleNr).ToList())
                        {
                            _dataContext.DeleteObject(position);
                        }
                        foreach (MEAS_Measurements measurement in GetMeasurementsForSampleNr(sampleNr, null))
                        {
                            foreach (MRES_MeasurementResults result in GetMeasurementResults(measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr))
                            {
                                _dataContext.DeleteObject(result);
                            }
                            _dataContext.DeleteObject(measurement);
                        }
                        _dataContext.DeleteObject(selection);
                        SavePendingChanges();
                        // A failed save is only reported, so the files of a sample still stored
                        // are kept.
                        if (_dataContext.SAMP_Samples.Any(samp => samp.SAMP_SampNr == sampleNr))
                        {
                            continue;
                        }

                        string samplepattern = DeletePatternSample(sampleNr);
                        // Result files are found in the results directory with the name pattern
                        // from DeletePatternSample for this sample number.
                        string[] deletefiles = Directory.GetFiles(_databaseFunctionalityParameters.ResultsDir, samplepattern);
                        foreach (string filename in deletefiles)
                        {
                            // A file that carries other attributes, such as read-only, is reset to
                            // Normal first, because File.Delete throws on a read-only file.
                            if ((File.GetAttributes(filename) & FileAttributes.Normal) != FileAttributes.Normal)
                                File.SetAttributes(filename, FileAttributes.Normal);
                            File.Delete(filename);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the whole run. Samples that were handled before it stay
                    // deleted, since each one was saved on its own.
                    Utils.HandleException(ex, false);
                }
            }
        }

        #endregion
    }


}
