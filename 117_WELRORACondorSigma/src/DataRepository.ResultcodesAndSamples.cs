/*
 * Reads and writes result codes, result code groups and samples for the repository through the
 * shared entity data context. Each public method here that uses _dataContext directly does so
 * inside lock(syncObject), so calls from several threads reach the context one at a time. Most
 * methods first log their own name when verbose database tracing is on. New rows are added to the
 * context and saved at once. Several sample creators then detach the new entity and reload it by
 * number, so callers get a freshly read object. Form-based samples link the chosen field items to
 * the sample through SITM_SampleFieldItems rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, WELRORA.SharedClasses.ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        public RCOD_Resultcodes GetResultcodeByGroupNrandCodeNr(int groupnr, byte codenr)
        {
            // The null-conditional read means nothing is logged when tsDatabaseActivity is null or
            // TraceVerbose is false; the same check opens most methods below.
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetResultcodeByGroupNrandCodeNr"));
            // The lock keeps the query on the shared context from overlapping with other
            // repository calls; C# locks are reentrant, so methods here may call each other while
            // holding it.
            lock (this.syncObject)
            {
                // Both sides are compared as int; the result is the first matching row, or null
                // when the group has no code with that number.
                var resultcodeByGroupNrandCodeNr = this._dataContext.RCOD_Resultcodes
                    .Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr && (int)rcode.RCOD_ResultcodeNr == (int)codenr)
                    .FirstOrDefault();
                return resultcodeByGroupNrandCodeNr;
            }
        }

        public RCGR_ResultcodeGroups GetNoneResultcodeGroup()
        {
            return DataRepository.NoneResultcodeGroupFlyWeight;
        }

        public ISPCResultcodeGroup GetNoneSPCResultGroupFlyWeight()
        {
            return (ISPCResultcodeGroup)DataRepository.NoneResultcodeGroupFlyWeight;
        }

        public int GetIndexforGroupNrandKeyNr(int groupnr, byte keynr)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetIndexforGroupNrandKeyNr"));
            lock (this.syncObject)
            {
                // Rows sort by RCOD_KeyIndex, or by RCOD_ResultcodeNr when the key index is null.
                // For example, codes (nr 0, key null), (nr 1, key 5) and (nr 2, key 1) sort as 0,
                // 1, 5, so code nr 2 sits at index 1.
                var ilist = this._dataContext.RCOD_Resultcodes
                    .Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr)
                    .OrderBy(rcode => rcode.RCOD_KeyIndex == null ? (int)rcode.RCOD_ResultcodeNr : (int)rcode.RCOD_KeyIndex);
                // Count runs one query and ToList a second; an empty group skips straight to the
                // -1 result.
                if (ilist.Count() > 0)
                {
                    var list = ilist.ToList();
                    // keynr is first tried as a key number, then as a plain code number; if
                    // neither lookup finds a code, or IndexOf finds no match in the list, the
                    // caller gets -1.
                    var resultcode = this.GetResultcodeByGroupNrandKeyNr(groupnr, keynr) ?? this.GetResultcodeByGroupNrandCodeNr(groupnr, keynr);
                    if (resultcode != null)
                        return list.IndexOf(resultcode);
                }
            }
            return -1;
        }

        /// <summary>
        /// Looks up by RCOD_Index, not by group and code number; returns null when no row has that
        /// index.
        /// </summary>
        public RCOD_Resultcodes GetResultcodeByIndex(long index)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetResultcodeByIndex"));
            lock (this.syncObject)
            {
                return this._dataContext.RCOD_Resultcodes
                    .Where(rcode => rcode.RCOD_Index == index)
                    .FirstOrDefault();
            }
        }

        public ISPCResultcode GetSPCResultCodeByIndex(long index)
        {
            // Returns the same entity typed as the interface; a null result passes through
            // unchanged.
            return this.GetResultcodeByIndex(index);
        }

        public RCOD_Resultcodes InsertResultcode(int groupnr)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("InsertResultcode"));
            // A new code starts as number 0 with action 1 and percentage off; the number is
            // replaced below when the group already has codes.
            RCOD_Resultcodes entity = new RCOD_Resultcodes()
            {
                RCOD_ResultcodeGroupNr = groupnr,
                RCOD_ResultcodeNr = (byte)0,
                RCOD_ResultcodeAction = (byte)1,
                RCOD_ResultcodePercentage = false
            };
            lock (this.syncObject)
            {
                // Only the code numbers of this group are selected, so numbering is per group.
                var ilist = this._dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == groupnr).Select(rcode => rcode.RCOD_ResultcodeNr);
                if (ilist.Count() > 0)
                    entity.RCOD_ResultcodeNr = Convert.ToByte(ilist.Max() + 1);
                _dataContext.AddObject("RCOD_Resultcodes", (object)entity);
                // The description is set after AddObject but before the save, so the stored row
                // holds an empty string.
                entity.RCOD_ResultcodeDescription = "";
                this.SavePendingChanges();
            }
            return entity;
        }

        public List<RCOD_Resultcodes> GetAllResultcodes()
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetAllResultcodes"));
            lock (this.syncObject)
                return this._dataContext.RCOD_Resultcodes.ToList<RCOD_Resultcodes>();
        }

        public void DeleteResultcode(RCOD_Resultcodes rcod)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("DeleteResultcode"));
            lock (this.syncObject)
            {
                // The row is only marked for deletion here; SavePendingChanges writes it at once,
                // and any error it raises is not caught in this method.
                this._dataContext.DeleteObject((object)rcod);
                this.SavePendingChanges();
            }
        }

        public ISPCResultcodeGroup GetResultcodeGroupFromNr(int? groupnr)
        {
            return this.GetResultcodeGroup(groupnr);
        }

        public RCGR_ResultcodeGroups GetResultcodeGroup(int? groupnr)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetResultcodeGroup"));
            // A null group number returns null without querying the context.
            if (!groupnr.HasValue)
                return (RCGR_ResultcodeGroups)null;
            lock (this.syncObject)
                return this._dataContext.RCGR_ResultcodeGroups
                    .Where(rcgr => rcgr.RCGR_ResultcodeGroupNr == groupnr)
                    .FirstOrDefault();
        }

        /// <summary>
        /// The description defaults to empty; the group is written with SaveChanges inside the
        /// lock, so the returned entity has been stored.
        /// </summary>
        public RCGR_ResultcodeGroups InsertResultcodeGroup(string descriptionname = "")
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("InsertResultcodeGroup"));
            RCGR_ResultcodeGroups entity = new RCGR_ResultcodeGroups();
            lock (this.syncObject)
            {
                this._dataContext.AddObject("RCGR_ResultcodeGroups", (object)entity);
                entity.RCGR_ResultcodeGroupDescription = descriptionname;
                _dataContext.SaveChanges();
            }
            return entity;
        }

        public RCGR_ResultcodeGroups CopyResultcodeGroup(RCGR_ResultcodeGroups rcgr)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("CopyResultcodeGroup"));
            // Only the description is carried over, with "-copy" appended, so "Visual" becomes
            // "Visual-copy"; the source group's result codes are not duplicated here.
            RCGR_ResultcodeGroups entity = new RCGR_ResultcodeGroups();
            lock (this.syncObject)
            {
                this._dataContext.AddObject("RCGR_ResultcodeGroups", (object)entity);
                entity.RCGR_ResultcodeGroupDescription = rcgr.RCGR_ResultcodeGroupDescription + "-copy";
                this.SavePendingChanges();
            }
            return entity;
        }

        public List<RCGR_ResultcodeGroups> GetAllResultcodeGroups()
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetAllResultcodeGroups"));
            lock (this.syncObject)
                return this._dataContext.RCGR_ResultcodeGroups.ToList<RCGR_ResultcodeGroups>();
        }

        public void DeleteResultcodeGroup(RCGR_ResultcodeGroups rcgr)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("DeleteResultcodeGroup"));
            lock (this.syncObject)
            {
                try
                {
                    this._dataContext.DeleteObject((object)rcgr);
                    this.SavePendingChanges();
                }
                catch (UpdateException ex)
                {
                    Utils.HandleException((Exception)ex, false);
                }
            }
        }

        public void CloseSample(SAMP_Samples sample)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("CloseSample"));
            // Closes the sample through the context's LockSample call using its number; this
            // method does not save, and CloseSPCSample saves right after calling it.
            lock (this.syncObject)
                this._dataContext.LockSample(new int?(sample.SAMP_SampNr));
        }

        public void CloseSPCSample(ISPCSample sample)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("CloseSPCSample"));
            lock (this.syncObject)
            {
                SAMP_Samples sample1 = sample as SAMP_Samples;
                // A sample that is not a SAMP_Samples instance is ignored without any error.
                if (sample1 == null)
                    return;
                this.CloseSample(sample1);
                // Pending changes are saved before the dates are read back, so the end date and
                // time come from the store after closing.
                this.SavePendingChanges();
                // Only the end date and time are used; the other two out values are discarded.
                this.TryGetDatesandTimesfromSampleNr(sample1.SAMP_SampNr, out int? dateOfBirth, out int? dateOfBirthServer, out int? sampEndDate, out int? sampEndTime);
                sample1.SAMP_EndDate = sampEndDate;
                sample1.SAMP_EndTime = sampEndTime;
                // The in-memory sample gets the stored end values first, then refreshes itself
                // through UpdateAfterOpenOrCloseSample.
                sample.UpdateAfterOpenOrCloseSample();
            }
        }

        public int GetLastSampleNrInDatabase()
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetLastSampleNrInDatabase"));
            lock (this.syncObject)
                return this._dataContext.SAMP_Samples.Count() == 0 ? 0 : this._dataContext.SAMP_Samples.Max(s => s.SAMP_SampNr);
        }

        public SAMP_Samples CreateGRRSample(
          IMethodCalibration calmethod,
          ISensorAssembly assembly,
          ITester tester,
          string filter,
          bool measurementwarning)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("CreateGRRSample"));

            double? tmpsetpoint = null;
            double tmpconvalue = 0.0;
            string tmpinfostring = null;
            // The calibration method fills the set point, conversion value and info string through
            // ref; a null set point means no sample is created and null is returned.
            calmethod.GetSetPointValue(tester, ref tmpsetpoint, ref tmpconvalue, ref tmpinfostring);

            SAMP_Samples entity, result;
            if (tmpsetpoint.HasValue)
            {
                // The comparison value is set point times conversion value, so 2.5 with 4.0 gives
                // 10.0. The sample has form number 0, no method history and auto print on.
                entity = new SAMP_Samples()
                {
                    SAMP_FormNr = new int?(0),
                    SAMP_ComparisonValue = (double)tmpsetpoint.Value * tmpconvalue,
                    SAMP_Remark = tmpinfostring,
                    SAMP_UserHistoryNr = new int?(this.UserGetHistoryNumber(this.machineParameters.CurrentUser)),
                    SAMP_MethodHistoryNr = new int?(),
                    SAMP_SensorHistoryNr = new int?(this.SensorGetHistoryNumber(assembly)),
                    SAMP_TesterSettingNr = this.TryGetTesterSettingNrFromSerialNr(tester.SerialNumber),
                    SAMP_AutoPrint = true
                };
                lock (this.syncObject)
                {
                    _dataContext.AddObject("SAMP_Samples", (object)entity);
                    // SaveChanges runs before Detach so the stored number is known; the sample is
                    // then reloaded by that number instead of returning the detached entity.
                    _dataContext.SaveChanges();
                    _dataContext.Detach(entity);
                    result = this.TryGetSampleFromNr(entity.SampleNr);
                }
            }
            else
                result = (SAMP_Samples)null;
            return result;
        }

        public ISPCSample CreateSPCSampleGrr(
          IMethodCalibration methodCalibration,
          ISensorAssembly sensorAssembly,
          ITester tester)
        {
            // Forwards with a null filter and no measurement warning, and returns the reloaded
            // sample, or null when no set point was given.
            return (ISPCSample)this.CreateGRRSample(methodCalibration, sensorAssembly, tester, (string)null, false);
        }

        /// <summary>
        /// Copies the field's number, control, name and input mask into a view item. Item number -1
        /// and an empty value stay when no matching field item is found later.
        /// </summary>
        private static void InitViewFieldItem(View_FIELD_FITM item, FIELD_Fields field)
        {
            item.FIELD_FieldNr = field.FIELD_FieldNr;
            item.FIELD_Control = field.FIELD_Control;
            item.FIELD_Name = field.FIELD_Name;
            item.FIELD_InputMask = field.FIELD_InputMask;
            item.FITM_ItemNr = -1;
            item.FITM_Value = "";
        }

        /// <summary>
        /// For each metadata pair, the key is resolved to a field and the value to a field item,
        /// each created if missing. The result maps field number to item number, the same shape as
        /// formValues in the form methods. If two keys resolve to one field number, Dictionary.Add
        /// throws ArgumentException.
        /// </summary>
        public Dictionary<int, int> StoreMetadataToFormValues(IDictionary<string, string> metadata)
        {
            var result = new Dictionary<int, int>();
            foreach (var item in metadata)
            {
                var field = this.GetOrInsertField(item.Key);
                var fieldItem = this.GetOrInsertFieldItem(field.FieldNr, item.Value);
                result.Add(field.FieldNr, fieldItem.FITM_ItemNr);
            }

            return result;
        }

        public ISPCSample CreateSPCSampleWithForm(
          IMethod method,
          string testerSerialNr,
          ISPCForms form,
          Dictionary<int, int> formValues)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("CreateSPCSampleWithForm"));
            List<View_FIELD_FITM> source = new List<View_FIELD_FITM>();
            lock (this.syncObject)
            {
                List<FIELD_Fields> list = this.GetFieldsinForm(form.FormNr, true);
                // With null or empty formValues, no field items are linked, but the sample is
                // still created below.
                if (!Utils.IsNullOrEmpty<KeyValuePair<int, int>>(formValues))
                {
                    foreach (FIELD_Fields field in list)
                    {
                        View_FIELD_FITM item = new View_FIELD_FITM();
                        this.GetFirstFieldItem(field.FIELD_FieldNr);
                        // Only form fields that have an entry in formValues get a link row; keys
                        // in formValues that are not fields of this form are ignored.
                        if (formValues.ContainsKey(field.FIELD_FieldNr))
                        {
                            DataRepository.InitViewFieldItem(item, field);
                            FITM_FieldItems fieldItem = this.GetFieldItem(item.FIELD_FieldNr, formValues[field.FIELD_FieldNr]);
                            if (fieldItem != null)
                            {
                                item.FITM_ItemNr = fieldItem.FITM_ItemNr;
                                item.FITM_Value = fieldItem.FITM_Value;
                            }
                            source.Add(item);
                        }
                    }
                }
                // Form samples keep their form number and have auto print off, unlike the samples
                // created without a form.
                SAMP_Samples entity = new SAMP_Samples()
                {
                    SAMP_FormNr = new int?(form.FormNr),
                    SAMP_AutoPrint = false,
                    SAMP_UserHistoryNr = new int?(this.UserGetHistoryNumber(this.machineParameters.CurrentUser)),
                    SAMP_MethodHistoryNr = new int?(this.MethodGetHistoryNumber(method)),
                    SAMP_TesterSettingNr = this.TryGetTesterSettingNrFromSerialNr(testerSerialNr)
                };
                Dictionary<int, string> fieldsForSample = new Dictionary<int, string>();
                this._dataContext.AddObject("SAMP_Samples", (object)entity);
                // This first save lets entity.SAMP_SampNr carry the number assigned by the store,
                // which the link rows below need.
                _dataContext.SaveChanges();
                foreach (View_FIELD_FITM view_FIELD_FITM in source)
                {
                    // Each link row ties the new sample to one field and the item chosen for it;
                    // an item number of -1 from InitViewFieldItem is stored as is.
                    SITM_SampleFieldItems entity1 = new SITM_SampleFieldItems()
                    {
                        SITM_SampleNr = entity.SAMP_SampNr,
                        SITM_ItemNr = view_FIELD_FITM.FITM_ItemNr,
                        SITM_FieldNr = view_FIELD_FITM.FIELD_FieldNr
                    };
                    this._dataContext.AddObject("SITM_SampleFieldItems", (object)entity1);
                    FITM_FieldItems fieldItem = this.GetFieldItem(view_FIELD_FITM.FIELD_FieldNr, view_FIELD_FITM.FITM_ItemNr);
                    if (fieldItem != null)
                    {
                        fieldsForSample.Add(view_FIELD_FITM.FIELD_FieldNr, fieldItem.FITM_Value);
                        // Writes back into the caller's formValues dictionary, so the caller sees
                        // the item number that was linked.
                        formValues[view_FIELD_FITM.FIELD_FieldNr] = view_FIELD_FITM.FITM_ItemNr;
                    }
                }
                // A second save writes all link rows together, after which the sample is detached,
                // reloaded by number and given its form fields.
                SavePendingChanges();
                _dataContext.Detach(entity);
                UtilsLogging2.LogChannel2Msg(string.Format("Issued sample nr {0}", (object)entity.SampleNr));
                SAMP_Samples sample = this.TryGetSampleFromNr(entity.SampleNr);
                this.SetSampleFieldsForSample(sample);
                return (ISPCSample)sample;
            }
        }

        public void EditSPCSampleWithForm(
          ISPCSample sample,
          ISPCForms form,
          Dictionary<int, int> formValues)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("EditSPCSampleWithForm"));
            lock (this.syncObject)
            {
                foreach (int key in formValues.Keys)
                {
                    // Works per field number. An existing link row has its item replaced;
                    // otherwise a new row is added. Fields missing from formValues keep their
                    // current links, and no row is removed.
                    SITM_SampleFieldItems fieldsForSample = this.GetSampleItemforSampleNrFieldNr(sample.SampleNr, key);
                    if (fieldsForSample == null)
                    {
                        fieldsForSample = new SITM_SampleFieldItems()
                        {
                            SITM_SampleNr = sample.SampleNr,
                            SITM_FieldNr = key
                        };
                        this._dataContext.AddObject("SITM_SampleFieldItems", (object)fieldsForSample);
                    }
                    fieldsForSample.SITM_ItemNr = formValues[key];
                }
                // One save covers every change in the loop.
                SavePendingChanges();
            }
        }

        private void SetSampleFieldsForSample(ISPCSample sample)
        {
            List<ISPCSampleFields> sampleFieldsForSample = this.GetSampleFieldsForSample(sample);
            // A null or empty field list returns early, so SetSampleFormFields runs only when
            // there is at least one field.
            if ((sampleFieldsForSample != null ? (sampleFieldsForSample.Count > 0 ? 1 : 0) : 0) == 0)
                return;
            foreach (ISPCSampleFields sampleFields in sampleFieldsForSample)
                sample.SPCSampleFormFields.Add(sampleFields);
            sample.SetSampleFormFields();
        }

        public List<SAMP_Samples> GetAllSamples()
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetAllSamples"));
            lock (this.syncObject)
                return this._dataContext.SAMP_Samples.ToList<SAMP_Samples>();
        }

        /// <summary>
        /// Loads every sample through GetAllSamples and returns the same objects typed as the
        /// interface in a new list.
        /// </summary>
        public IList<ISPCSample> GetAllSPCSamples() => (IList<ISPCSample>)this.GetAllSamples().Cast<ISPCSample>().ToList<ISPCSample>();

        public ISPCSample CreateSPCSampleWithoutForm(IMethod method, string testerSerialNr)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("CreateSPCSampleWithoutForm"));
            lock (this.syncObject)
            {
                // Samples without a form use form number 0 and have auto print on.
                SAMP_Samples entity = new SAMP_Samples()
                {
                    SAMP_FormNr = new int?(0),
                    SAMP_UserHistoryNr = new int?(this.UserGetHistoryNumber(this.machineParameters.CurrentUser)),
                    SAMP_MethodHistoryNr = new int?(this.MethodGetHistoryNumber(method)),
                    SAMP_TesterSettingNr = this.TryGetTesterSettingNrFromSerialNr(testerSerialNr),
                    SAMP_AutoPrint = true
                };
                int? methodHistoryNr = entity.SAMP_MethodHistoryNr;
                int num = 0;
                // A method history number of 0 is stored as null. For example, if
                // MethodGetHistoryNumber returns 0, SAMP_MethodHistoryNr is saved empty.
                if (methodHistoryNr.GetValueOrDefault() == num & methodHistoryNr.HasValue)
                    entity.SAMP_MethodHistoryNr = new int?();
                this._dataContext.AddObject("SAMP_Samples", (object)entity);
                _dataContext.SaveChanges();
                _dataContext.Detach(entity);
                UtilsLogging2.LogChannel2Msg(string.Format("Issued sample nr {0}", (object)entity.SampleNr));
                // After saving and detaching, the sample is reloaded by number so the caller gets
                // a fresh object.
                return (ISPCSample)this.TryGetSPCSampleFromNr(entity.SampleNr);
            }
        }

        /// <summary>
        /// Returns whichever non-null sample has the higher SAMP_SampNr; if only one is non-null,
        /// that one is returned. A tie returns sample1, and two nulls return null.
        /// </summary>
        private SAMP_Samples LargestSampleNr(SAMP_Samples sample1, SAMP_Samples sample2)
        {
            if (sample1 == null && sample2 == null)
                return (SAMP_Samples)null;
            if (sample1 != null && sample2 == null)
                return sample1;
            if (sample2 != null && sample1 == null)
                return sample2;
            if (sample1 == null || sample2 == null)
                return (SAMP_Samples)null;
            return sample1.SAMP_SampNr >= sample2.SAMP_SampNr ? sample1 : sample2;
        }

        public SAMP_Samples GetLatestClosedSampleForWhereClause(string whereClause)
        {
            bool? traceVerbose = DataRepository.tsDatabaseActivity?.TraceVerbose;
            if (traceVerbose.HasValue && traceVerbose.GetValueOrDefault())
                this.LogSend(Utils45.GetNameOfCallingFunction("GetLatestClosedSampleForWhereClause"));
            // A null or empty clause returns null without querying.
            if (string.IsNullOrEmpty(whereClause))
                return (SAMP_Samples)null;
            // Only closed samples, with an end date set, qualify, highest number first.
            // whereClause follows directly after the SAMP_SampNr column, so it supplies the
            // comparison, for example " < 500".
            string commandText = string.Format("SELECT * FROM SAMP_Samples WHERE SAMP_Samples.SAMP_EndDate IS NOT NULL AND SAMP_Samples.SAMP_SampNr{0} ORDER BY SAMP_SampNr DESC", (object)whereClause);
            lock (this.syncObject)
            {
                SAMP_Samples sample = this._dataContext.ExecuteStoreQuery<SAMP_Samples>(commandText).FirstOrDefault<SAMP_Samples>();
                // Only the number of the first row is used; the sample is loaded again through
                // TryGetSampleFromNr, and null comes back when no row matched.
                return sample != null ? this.TryGetSampleFromNr(sample.SAMP_SampNr) : (SAMP_Samples)null;
            }
        }
    }
}
