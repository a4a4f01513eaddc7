/*
 * Provides the SPC side of the data repository: creating, copying, exporting and importing forms
 * with their fields and field items, creating, copying and saving methods, managing which methods
 * are blocked on which sensor, copying result codes and fetching the latest sample for a form.
 * Every access to the shared `_dataContext` runs inside `lock (syncObject)`, so these members can
 * be called from several threads against one context. New rows are added with `AddObject` and then
 * saved. Entities handed back to callers are often detached first so that later reads go back to
 * the database rather than to cached state. Export and import must register the same four entity
 * types with `XmlSerializer`, or the exported text cannot be read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.EntityClient;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;
using WELRORA.BridgeInterfaces;
using WELRORA.QueryModel;
using WELRORA.Shapes3d;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.MeasurementResultStatistics.StatisticsService;
using WELRORA.ResultCodesCore;
using IMethodRequiringBondTester = WELRORA.SharedClasses.IMethodRequiringBondTester;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.BaseClasses;
using WELRORA.SemiE10SystemStateManager;


namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        #region SPC stuff

        /// <summary>
        /// Creates and saves an empty form, with blank name and description, and returns the
        /// tracked entity so the caller can fill it in and save it later.
        /// </summary>
        public ISPCForms InsertSPCForm()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(InsertSPCForm)));

            var newform =
                new FORM_Forms {FORM_Name = "", FORM_Description = ""};

            lock (syncObject)
            {
                _dataContext.AddObject("FORM_Forms", newform);

                SavePendingChanges();
            }

            return newform;
        }

        /// <summary>
        /// Copies the form row first and then its form-field links to the new form number. If the
        /// form copy yields null, no links are copied and null is returned.
        /// </summary>
        public ISPCForms CopySPCForm(ISPCForms spcform)
        {
            var nform = CopyForm(spcform as FORM_Forms);

            if (nform != null)
                CopyFormFieldsFromTo(spcform.FormNr, nform.FORM_FormNr);
            return nform;
        }

        /// <summary>
        /// Builds one flat XML list holding the form, its form-field links, the items of each
        /// linked field and each distinct field definition. A null form gives null rather than
        /// empty XML.
        /// </summary>
        public string ExportSPCForm(ISPCForms spcForm)
        {
            if (spcForm == null)
                return null;

            var fields = GetFormFieldsForForm(spcForm.FormNr);
            List<ISPCFieldItems> fieldItems = new List<ISPCFieldItems>();
            List<ISPCFields> rootFields = new List<ISPCFields>();

            foreach (var form in fields)
            {
                // Items of every form field are collected together, once per field.
                var fielditemsforfield = GetSPCFieldItemsForSPCField(form.FieldNr, null, false);

                // The `rootFields` check runs before this field is added below. If a form links
                // field 5 on two lines, the first pass adds field 5's items and the second finds 5
                // in `rootFields` and skips them.
                if (fielditemsforfield != null && !rootFields.Any((f) => f.FieldNr == form.FieldNr))
                    fieldItems.AddRange(fielditemsforfield);

                // All fields are loaded and then filtered in memory on each pass, so there is one
                // full fetch per form field.
                var fieldsforFormField = GetAllSPCFields().Where((f) => (form.FieldNr == f.FieldNr));

                foreach (var fieldForFormField in fieldsforFormField)
                {
                    if (!rootFields.Any((f) => f.FieldNr == fieldForFormField.FieldNr))
                        rootFields.Add(fieldForFormField);
                }
            }

            List<object> exportObjects = new List<object>();
            exportObjects.Add(spcForm);
            exportObjects.AddRange(fields);
            exportObjects.AddRange(fieldItems);
            exportObjects.AddRange(rootFields);

            // The extra types let the serializer write and read the concrete entity classes inside
            // a `List<object>`. This list must stay the same as the one in `ImportSPCForm`.
            XmlSerializer ser = new XmlSerializer(typeof(List<object>), new Type[]
            {
                typeof(FORM_Forms),
                typeof(FFLD_FormFields),
                typeof(FITM_FieldItems),
                typeof(FIELD_Fields)
            });


            // `StringWriter` reports UTF-16, so the XML declaration says utf-16. The import
            // encodes with `Encoding.Unicode` to match that.
            using (StringWriter exportWriter = new StringWriter())
            {
                ser.Serialize(exportWriter, exportObjects);

                return exportWriter.ToString();
            }
        }

        /// <summary>
        /// Recreates a form from `ExportSPCForm` output as new rows with new numbers rather than
        /// overwriting existing ones. The form, each field, each field item and each form link is
        /// saved one at a time. Returns null when the XML has no form.
        /// </summary>
        public ISPCForms ImportSPCForm(string serializedForm)
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<object>), new Type[]
            {
                typeof(FORM_Forms),
                typeof(FFLD_FormFields),
                typeof(FITM_FieldItems),
                typeof(FIELD_Fields)
            });

            using (MemoryStream serializeStream = new MemoryStream(Encoding.Unicode.GetBytes(serializedForm)))
            {
                object deserializedObject = ser.Deserialize(serializeStream);
                List<object> deserializedObject_list = deserializedObject as List<object>;


                //Creating FORM
                var fForm = deserializedObject_list.OfType<FORM_Forms>().FirstOrDefault();

                if (fForm != null)
                {
                    // Only these form properties are carried over. The form number comes from the
                    // save below.
                    var newForm = new FORM_Forms()
                    {
                        FORM_Name = fForm.FORM_Name,
                        FORM_Description = fForm.FORM_Description,
                        FORM_Barcode = fForm.FORM_Barcode,
                        FORM_LimitSamples = fForm.FORM_LimitSamples,
                        FORM_NrSamples = fForm.FORM_NrSamples,
                        FORM_AutoPrint = fForm.FORM_AutoPrint,
                    };

                    lock (syncObject)
                    {
                        _dataContext.AddObject("FORM_Forms", newForm);
                        SavePendingChanges();
                    }

                    // Each field in the file becomes a new field row even if an identical field
                    // already exists. Its items and form links are found by the field number
                    // stored in the file.
                    foreach (var fileField in deserializedObject_list.OfType<FIELD_Fields>())
                    {
                        var newField = new FIELD_Fields()
                        {
                            FIELD_Name = fileField.FIELD_Name,
                            FIELD_Control = fileField.FIELD_Control,
                            FIELD_InputMask = fileField.FIELD_InputMask,
                            FIELD_ValuesTesterSpecific = fileField.FIELD_ValuesTesterSpecific,
                        };

                        // This save has to happen before the items and links are built, because
                        // they take `newField.FIELD_FieldNr` as read after the save.
                        lock (syncObject)
                        {
                            _dataContext.AddObject("FIELD_Fields", newField);
                            SavePendingChanges();
                        }

                        foreach (var fitemfofield in deserializedObject_list.OfType<FITM_FieldItems>()
                            .Where((f) => f.FITM_FieldNr == fileField.FIELD_FieldNr))
                        {
                            // The old field number is swapped for the new one, while item number,
                            // value and index are kept. For example, file field 12 saved as field
                            // 87 gives items with `FITM_FieldNr` 87.
                            var newFieldItem = new FITM_FieldItems()
                            {
                                FITM_FieldNr = (int) newField.FIELD_FieldNr,
                                FITM_ItemNr = fitemfofield.FITM_ItemNr,
                                FITM_Value = fitemfofield.FITM_Value,
                                FITM_IndexNr = fitemfofield.FITM_IndexNr,
                            };

                            lock (syncObject)
                            {
                                _dataContext.AddObject("FITM_FieldItems", newFieldItem);


                                SavePendingChanges();
                            }
                        }

                        foreach (var ffieldItemOfField in deserializedObject_list.OfType<FFLD_FormFields>()
                            .Where((f) => f.FFLD_FieldNr == fileField.FIELD_FieldNr))
                        {
                            // Every imported link points to `newForm`, whatever form number the
                            // file recorded. Links whose field is not in the file are never
                            // reached and are not imported.
                            var newFormField = new FFLD_FormFields()
                            {
                                FFLD_FieldNr = (int) newField.FIELD_FieldNr,
                                FFLD_FormNr = newForm.FORM_FormNr,
                                FFLD_LineNr = ffieldItemOfField.FFLD_LineNr,
                                FFLD_BarcodeParser = ffieldItemOfField.FFLD_BarcodeParser,
                                FFLD_Filter = ffieldItemOfField.FFLD_Filter
                            };

                            lock (syncObject)
                            {
                                _dataContext.AddObject("FFLD_FormFields", newFormField);

                                SavePendingChanges();
                            }
                        }
                    }

                    return newForm;
                }
            }

            return null;
        }

        /// <summary>
        /// New fields start with no name and the integer control type.
        /// </summary>
        public ISPCFields InsertSPCField()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(InsertSPCField)));

            var newfield =
                new FIELD_Fields {FIELD_Name = "", FIELD_Control = (byte) A_FormFieldType.INTEGER};

            lock (syncObject)
            {
                _dataContext.AddObject("FIELD_Fields", newfield);

                SavePendingChanges();
            }

            return newfield;
        }

        public ISPCFormFields InsertSPCFormField(int formnr, int fieldnr, bool filter)
        {
            return InsertFormField(formnr, fieldnr, filter);
        }

        public ISPCFieldItems InsertSPCFieldItem(int fieldnr)
        {
            return InsertFieldItem(fieldnr);
        }

        /// <summary>
        /// Names the method one past the highest method number. With a maximum of 41, it becomes
        /// "Method 42". This also overwrites `Name` on the caller's `method_settings`.
        /// </summary>
        public ISPCMethods InsertMethod(IMethod method_settings)
        {
            var nmethod = new METH_Methods();

            method_settings.Name = string.Format("Method {0}", GetMaximumMethodNr() + 1);
            MethodCopyFromSetting(nmethod, method_settings);

            lock (syncObject)
            {
                _dataContext.AddObject("METH_Methods", nmethod);
                // The save must come before the detach so that `METH_MethodNr` holds the stored
                // number used for the lookup at the end.
                _dataContext.SaveChanges();
                // direct inserted method needs to be deleted from state tracking, since other methodsettings
                // are being retrieved from the database.
                _dataContext.Detach(nmethod);
            }

            // Returns a fresh read of the method by number, not the entity that was inserted.
            return TryGetSPCMethodForMethodNr(nmethod.METH_MethodNr);
        }

        /// <summary>
        /// Builds the copy from the source's SPC values plus its stored settings. The `automation`
        /// argument decides the copy's automation flag. The name comes from the stored setting, via
        /// `MethodCopyFromSetting`.
        /// </summary>
        public ISPCMethods CopyMethod(ISPCMethods spcmethod, bool automation)
        {
            if (spcmethod == null)
                return null;

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(CopyMethod)));

            var method = GetMethodSettingFromMethodNr(spcmethod.MethodNr);
            var nmethod = new METH_Methods
            {
                METH_AutomationMethods = automation,
                METH_AutoResultcode = spcmethod.AutoResultcode,
                METH_ResultcodeGroupNr = spcmethod.ResultcodeGroupNr,
                METH_ResultcodeIndex = spcmethod.ResultcodeIndex,
                METH_SensorMaxForceRange = spcmethod.MaxForceRange,
                METH_FormNr = spcmethod.FormNr
            };

            MethodCopyFromSetting(nmethod, method);

            lock (syncObject)
            {
                _dataContext.AddObject("METH_Methods", nmethod);
                _dataContext.SaveChanges();
            }

            return TryGetSPCMethodForMethodNr(nmethod.METH_MethodNr);
        }


        /// <summary>
        /// Reads from the method view and detaches the row. Changes to the returned object are
        /// therefore not saved by later calls to `SavePendingChanges`.
        /// </summary>
        public ISPCMethods GetSPCMethodByNumber(int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetSPCMethodByNumber)));

            lock (syncObject)
            {
                var method = _dataContext.View_METH_Methods
                    .Where(m => m.METH_MethodNr == methodNr).FirstOrDefault();

                if (method != null)
                    _dataContext.Detach(method);
              
                return method;
            }
        }

        public ISPCUsers TryGetSPCUserFromUserName(string username)
        {
            // Null or empty user names return null without a lookup.
            return string.IsNullOrEmpty(username) ? null : TryGetUserFromUserName(username);
        }

        public ISPCResultcode InsertSPCResultcode(int groupnr)
        {
            return InsertResultcode(groupnr);
        }

        public ISPCResultcodeGroup InsertSPCResultcodeGroup(string descriptionname = "")
        {
            return InsertResultcodeGroup(descriptionname);
        }

        #endregion SPC  stuff

        public IMethod GetMethodSettingFromMethodNr(int methodNr)
        {
            var method = TryGetMethodByNumber(methodNr, true);

            return GetMethodSetting(method);
        }

        // Count native method occurence
        public int CountMethodNameOccurence(string methodname)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(CountMethodNameOccurence)));

            lock (syncObject)
            {
                return
                    _dataContext.METH_Methods.Where(
                        method => method.METH_MethodName == methodname && method.METH_AutomationMethods == false)
                        .Count();
            }
        }

        public IMethod GetMethodSetting(ISPCMethodHistory history)
        {
            return GetMethodSetting(history as MHIS_MethodHistory);
        }

        /// <summary>
        /// A row in `MSEN_MethodNotInSensor` marks a sensor/method pair. The insert only happens
        /// when `CheckSensorSerialMethodNr` finds no such row, so the same pair is not stored
        /// twice.
        /// </summary>
        public void AddMethodSensor(string sensorSerial, int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(AddMethodSensor)));

            if (CheckSensorSerialMethodNr(sensorSerial, methodNr))
            {
                lock (syncObject)
                {
                    var methodsensor =
                        new MSEN_MethodNotInSensor {MSEN_SensorSerialNr = sensorSerial, MSEN_MethodNr = methodNr};

                    _dataContext.AddObject("MSEN_MethodNotInSensor", methodsensor);
                    try
                    {
                        SavePendingChanges();
                        // SavePendingChanges handles a save error itself and then detaches every
                        // entity, this row included.
                        _dataContext.Detach(methodsensor);
                    }
                    catch (Exception ex)
                    {
                        // Failures are passed to `Utils.HandleException` with `false` and not
                        // rethrown, so the caller is not told that the insert failed.
                        Utils.HandleException(ex, false);
                    }
                }
            }
        }


        /// <summary>
        ///     Delete lock on methodnumber from sensor according to sensor serial number
        /// </summary>
        /// <param name="sensorSerial"></param>
        /// <param name="methodNr"></param>
        public void DelMethodSensor(string sensorSerial, int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(DelMethodSensor)));

            lock (syncObject)
            {
                var query = _dataContext.MSEN_MethodNotInSensor
                    .Where(msen => msen.MSEN_SensorSerialNr == sensorSerial && msen.MSEN_MethodNr == methodNr);

                // When several rows match the pair, only the first one is deleted. A pair with no
                // row is a no-op.
                if (query.Count() > 0)
                {
                    var methodsensor = query.FirstOrDefault();

                    if (methodsensor != null)
                    {
                        _dataContext.DeleteObject(methodsensor);

                        try
                        {
                            SavePendingChanges();
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one new code in `copy_groupnr` for each code in `org_groupnr`, copying its
        /// action, percentages, description, script, camera, stage and threshold values. Copying 4
        /// codes from group 3 to group 7 adds 4 codes to group 7. The original rows are untouched.
        /// </summary>
        public void CopyResultcodesFromTo(int org_groupnr, int copy_groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(CopyResultcodesFromTo)));

            lock (syncObject)
            {
                // `ToList` loads the source codes before any inserts, so the codes added to the
                // context during the loop are not part of what is being enumerated.
                foreach (
                    var rcode in
                    _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == org_groupnr).ToList()
                )
                {
                    var newcode = InsertResultcode(copy_groupnr);
                    newcode.RCOD_ResultcodeAction = rcode.RCOD_ResultcodeAction;
                    newcode.RCOD_ResultcodePercentage = rcode.RCOD_ResultcodePercentage;
                    newcode.RCOD_ResultcodeDescription = rcode.RCOD_ResultcodeDescription;
                    newcode.RCOD_AutogradePercentage = rcode.RCOD_AutogradePercentage;
                    newcode.RCOD_AutogradeScript = rcode.RCOD_AutogradeScript;
                    newcode.RCOD_CameraParameters = rcode.RCOD_CameraParameters;
                    newcode.RCOD_StagePosition = rcode.RCOD_StagePosition;
                    newcode.RCOD_Threshold = rcode.RCOD_Threshold;
                }

                // The copied values are set on the new entities and written by this single save at
                // the end.
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Deletes any tracked entity and saves at once. Form-field links get extra checks before
        /// the delete.
        /// </summary>
        public void DeleteObject(object entity)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(DeleteObject)));

            lock (syncObject)
            {
                var formField = entity as FFLD_FormFields;

                if (formField != null)
                {
                    // The attempt is traced before the permission check, so refused deletes are
                    // logged as well.
                    Trace.WriteLine(
                        $"{Utils.Timestamp}====>Form field delete initiated for {formField.FFLD_FormNr} and {formField.FFLD_FieldNr},{formField.FIELD_Fields?.FIELD_Name}, user: {machineParameters.CurrentUser?.Name}");

                    // A form-field delete is refused, by throwing before anything is removed, only
                    // when a user is logged in below technician level. With no current user, the
                    // delete goes ahead.
                    if (machineParameters.CurrentUser != null &&
                        machineParameters.CurrentUser.OperatorLevel < OperatorLevels.TECHNICIAN)

                        throw new ApplicationException(
                            $"{Utils.Timestamp}====>Form field delete not permitted for {formField.FFLD_FormNr} and {formField.FFLD_FieldNr},{formField.FIELD_Fields?.FIELD_Name}, user: {machineParameters.CurrentUser?.Name}");

                }

                _dataContext.DeleteObject(entity);

                SavePendingChanges();
            }
        }

        /// <summary>
        /// Looks the method entity up by number and deletes it through `DeleteMethod`. A null
        /// argument, or an unknown number, does nothing.
        /// </summary>
        public void DeleteSPCMethod(ISPCMethods spcmethod)
        {
            if (spcmethod == null)
                return;

            var method = TryGetMethodByNumber(spcmethod.MethodNr, false);
            if (method != null)
                DeleteMethod(method);
        }

        /// <summary>
        ///     Save tester settings for SPC application
        /// </summary>
        /// <param name="spcfilter"></param>
        /// <param name="spctester"></param>
        /// <param name="enabled"></param>

        public void SaveTesterSelection(ISPCContainsFilteredForTester spcfilter, ISPCTesterSettings spctester,
            bool enabled)
        {
            // Dispatches on the filter's runtime type: form, then field item, then method. The
            // first match wins, and any other type is ignored without error.
            if (spcfilter is ISPCForms)
            {
                SaveTesterFormSelection(spcfilter as ISPCForms, spctester, enabled);
                return;
            }

            if (spcfilter is ISPCFieldItems)
            {
                SaveTesterFieldItemSelection(spcfilter as ISPCFieldItems, spctester, enabled);
                return;
            }

            if (spcfilter is ISPCMethods)
            {
                SaveTesterMethodSelection(spcfilter as ISPCMethods, spctester, enabled);
            }
        }

        public void SaveUserGroupSelection(ISPCContainsFilteredForUserGroup spcfilter, ISPCUserGroups spcgroup,
            bool enabled)
        {
            // Only method filters are handled here. Other filter types are ignored.
            if (spcfilter is ISPCMethods)
            {
                SaveUserGroupMethodSelection(spcfilter as ISPCMethods, spcgroup, enabled);
            }
        }

        public ISPCSample GetLatestSPCSampleforMethod(int methodnr)
        {
            return GetLatestSampleforMethod(methodnr);
        }

        public ISPCSample GetLatestSPCSampleforMethodandForm(int methodnr, int formnr, string testerSerialNr)
        {
            return GetLatestSampleforMethodandForm(methodnr, formnr, testerSerialNr);
        }

        /// <summary>
        /// Returns the sample with the highest `SAMP_SampNr` for the form. Form number 0 returns
        /// null.
        /// </summary>
        public ISPCSample GetLatestSPCSampleforFormNr(int formnr, string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetLatestSPCSampleforFormNr)));

            if (formnr == 0)
                return null;

            lock (syncObject)
            {
                var tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);

                // If the serial number matches no tester setting, the newest sample from any
                // tester is returned rather than null.
                if (tsetting == null)
                {
                    return (_dataContext.SAMP_Samples.OrderByDescending(samp => samp.SAMP_SampNr)
                        .Where(samp => samp.SAMP_FormNr == formnr).FirstOrDefault());
                }

                return (_dataContext.SAMP_Samples.OrderByDescending(samp => samp.SAMP_SampNr)
                    .Where(samp => samp.SAMP_FormNr == formnr && samp.SAMP_TesterSettingNr == tsetting.TSET_TesterSettingNr)
                    .FirstOrDefault());
            }
        }

        public void Save()
        {
            SavePendingChanges();
        }


        /// <summary>
        ///     Save SPC method
        ///     Only use common SPC method items and update here
        /// </summary>
        /// <param name="spcmethod"></param>
        public void SaveSPCMethod(ISPCMethods spcmethod, IMethod methodsetting)
        {
            if (spcmethod == null || methodsetting == null)
                return;

            var method = TryGetMethodByNumber(spcmethod.MethodNr, false);

            if (method == null)
                return;

            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(SaveSPCMethod)));

            lock (syncObject)
            {
                method.METH_AutomationMethods = spcmethod.AutomationMethod;
                method.METH_AutoResultcode = spcmethod.AutoResultcode;
                method.METH_FormNr = spcmethod.FormNr;
                method.METH_MethodOrderNr = spcmethod.OrderNr;
                method.METH_ResultcodeGroupNr = spcmethod.ResultcodeGroupNr;
                method.METH_ResultcodeIndex = spcmethod.ResultcodeIndex;
                method.METH_SensorMaxForceRange = spcmethod.MaxForceRange;
                MethodCopyFromSetting(method, methodsetting);

                SavePendingChanges();
                _dataContext.Detach(method);

                spcmethod.MethodType = methodsetting.MethodType.Name;
                spcmethod.Destructive = ((IMethodRequiringBondTester) methodsetting).Destructive;
                spcmethod.MethodName = methodsetting.Name;

                // Get date and time
                int? Hrs, Min, Dys, Mnt;
                // The hours, minutes, days and months are read back for the saved method number
                // and passed to `SetDateTime`, so the caller's object matches the database.
                TryGetDatesandTimesfromMethodNr(method.METH_MethodNr, out Hrs, out Min, out Dys, out Mnt);
                spcmethod.SetDateTime(Hrs, Min, Dys, Mnt);
            }
        }

        /// <summary>
        /// Returns true when no `MSEN_MethodNotInSensor` row exists for the pair, and false when
        /// one does.
        /// </summary>
        public bool CheckSensorSerialMethodNr(string sensorSerial, int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction(nameof(CheckSensorSerialMethodNr)));

            lock (syncObject)
            {
                var retval = true;
                // `StoreWins` reloads the table from the database first, so rows added or removed
                // through other contexts are taken into account.
                _dataContext.Refresh(System.Data.Entity.Core.Objects.RefreshMode.StoreWins, _dataContext.MSEN_MethodNotInSensor);


                var sensmethod =
                    _dataContext.MSEN_MethodNotInSensor.Where(
                        msen => msen.MSEN_SensorSerialNr == sensorSerial && msen.MSEN_MethodNr == methodNr)
                        .FirstOrDefault();

                if (sensmethod != null)
                {
                    // The found row is detached so that this check leaves nothing tracked.
                    _dataContext.Detach(sensmethod);
                    retval = false;
                }

                return retval;
            }
        }

        /// <summary>
        /// Reads the method and form assigned to a sensor assembly's setting. Without a setting,
        /// both numbers and the method name come back null and the form name is
        /// `Resources.DatabaseNone`.
        /// </summary>
        public void GetMethodNrAndFormNrForSensorAssembly(ISensorAssembly sensorassembly, out int? methodnr,
            out int? formnr,
            out string methodname, out string formname)
        {
            methodnr = null;
            formnr = null;
            methodname = null;
            formname = Resources.DatabaseNone;
            var sensorsetting = GetSensorSetting(sensorassembly);
            if (sensorsetting != null)
            {
                methodnr = sensorsetting.SSET_MethodNr;
                if (methodnr == null)
                    methodname = null;
                else
                {
                    var method = TryGetSPCMethodForMethodNr(methodnr.Value);
                    // The method name stays null if the number no longer resolves to a method.
                    methodname = method?.MethodName;
                }
                formnr = sensorsetting.SSET_FormNr;
                if (formnr != null)
                {
                    // If the form number resolves to no form, `formname` keeps the
                    // `Resources.DatabaseNone` text set above.
                    var form = TryGetFormNr(formnr.Value);
                    if (form != null)
                        formname = form.FORM_Name;
                }
            }
        }
    }
}
