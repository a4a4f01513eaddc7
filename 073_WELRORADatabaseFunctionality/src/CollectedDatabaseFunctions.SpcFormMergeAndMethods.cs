/*
 * Implements part of the SPC data-provider interface on the shared entity context `_dataContext`.
 * It covers importing and merging serialized forms, inserting, copying and saving methods, adding
 * fields, form fields and result codes, sensor exclusion rows, tester and user-group selections,
 * and latest-sample lookups. Most writers take `syncObject`, change entities and then persist with
 * `SavePendingChanges` or `SaveChanges`. Several detach entities after saving, so the returned
 * objects are no longer tracked by the context. Imports run in two calls:
 * `CheckImportSPCFormsAsync` pairs each serialized form with any stored form of the same name, and
 * `ImportAndMergeSPCForm` then merges one import into its stored counterpart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;

using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : SharedClasses.ISPCDataProviderInterface, ITesterRepository, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        #region interface implementations

        #region ISPCDataProviderInterface
        /// <summary>
        /// Merges one deserialized import into the stored form whose `FORM_Name` equals the
        /// imported form's `Name`. It overwrites five form settings and saves.
        /// `ProcessFieldsWithFieldsItems` then yields containers that map each file field number
        /// (`OldKey`) to its database number (`NewKey`). For each pair, every file form-field row
        /// pointing at the old number becomes a new link from the stored form to the new number.
        /// Returns null when the import holds no form or no stored form matches; otherwise it
        /// returns the stored form.
        /// </summary>
        public ISPCForms ImportAndMergeSPCForm(List<object> importObjects, ISPCFormTracker spcFormTracker = null)
        {
            // Only the first `FORM_Forms` object in the import is used; any further ones are
            // ignored.
            var fileForm = importObjects.OfType<SPCDatabase.FORM_Forms>().FirstOrDefault();
            if (fileForm != null)
            {
                var dbForm = _dataContext.FORM_Forms
                .Where(form => form.FORM_Name == fileForm.Name)
                .FirstOrDefault();


                // A name with no stored form returns null here without creating anything, so
                // merging only ever targets existing forms.
                if (dbForm == null)
                {
                    return null;
                }

                dbForm.FORM_Description = fileForm.FORM_Description;
                dbForm.FORM_Barcode = fileForm.FORM_Barcode;
                dbForm.FORM_LimitSamples = fileForm.FORM_LimitSamples;
                dbForm.FORM_NrSamples = fileForm.FORM_NrSamples;
                dbForm.FORM_AutoPrint = fileForm.FORM_AutoPrint;
                // Saved before the field pass, so the form settings stay persisted even if a later
                // step throws.
                SavePendingChanges();

                #region fields
                List<TransactedFieldContainer<SPCDatabase.FIELD_Fields, int>> fileFields = ProcessFieldsWithFieldsItems(importObjects, spcFormTracker);

                for (int i = 0; i < fileFields.Count; i++) // note: dupes -> merging
                {
                    // Example: a file field numbered 7 that `ProcessFieldsWithFieldsItems` stored
                    // as 42 collects every file row with `FFLD_FieldNr` 7, and each becomes a link
                    // to field 42.
                    List<SPCDatabase.FFLD_FormFields> fileFormFields = importObjects.OfType<FFLD_FormFields>().Where(ffld => ffld.FFLD_FieldNr == fileFields[i].OldKey).ToList();
                    for (int j = 0; j < fileFormFields.Count; j++)
                    {
                        // Matching is by field name, not number, because imported numbers differ
                        // from database ones. A form that already lists a field with this name
                        // gets no second link.
                        int indxField = GetFormFieldsforForm(dbForm.FormNr).Where(ff => ff.FIELD_Fields.FIELD_Name == fileFormFields[j].FIELD_Fields.FIELD_Name).Any() ? 1 : 0;
                        if (1 == indxField) { continue; }
                        SPCDatabase.FFLD_FormFields newff = new SPCDatabase.FFLD_FormFields
                        {
                            FFLD_FieldNr = fileFields[i].NewKey,
                            FFLD_FormNr = dbForm.FormNr,
                            FFLD_LineNr = fileFormFields[j].FFLD_LineNr,
                            FFLD_BarcodeParser = fileFormFields[j].FFLD_BarcodeParser,
                            FFLD_Filter = fileFormFields[j].FFLD_Filter,
                        };
                        // The new link takes the line number, barcode parser and filter from the
                        // file row, but uses the database numbers for both form and field.
                        _dataContext.AddObject("FFLD_FormFields", newff);
                        // Each link is saved as it is added rather than once at the end.
                        SavePendingChanges();
                    }
                }
                return dbForm;
                #endregion fields
            }
            return null;
        }

        /// <summary>
        /// Deserializes each XML string into a `List&lt;object&gt;` whose known types are the four
        /// form-related entities. Imports without a form are dropped. The rest are left-joined by
        /// name against the stored forms, giving one DTO per import when nothing matches and one
        /// per matching stored form otherwise. Runs synchronously and wraps the array in a
        /// completed task.
        /// </summary>
        public Task<Result<ImportSPCDTO, WELRORAApplicationException>[]> CheckImportSPCFormsAsync(string[] serializedForms) {
            XmlSerializer xmlSerializer = new XmlSerializer(
                typeof(List<object>),
                new Type[] {
                    typeof(SPCDatabase.FORM_Forms),
                    typeof(SPCDatabase.FFLD_FormFields),
                    typeof(SPCDatabase.FITM_FieldItems),
                    typeof(SPCDatabase.FIELD_Fields)
                }
            );
            // `AsParallel` without `AsOrdered` does not keep input order, so results may come back
            // in a different order from `serializedForms`. A deserialization failure surfaces as
            // an `AggregateException`.
            var importForms = serializedForms
                .AsParallel()
                .Select(serializedForm => 
                    xmlSerializer.Deserialize(new MemoryStream(Encoding.Unicode.GetBytes(serializedForm))) as List<object>
                )
                .Select(importObject =>
                    new KeyValuePair<List<object>, SPCDatabase.FORM_Forms>(
                        importObject, 
                        importObject.OfType<SPCDatabase.FORM_Forms>().FirstOrDefault()
                    )
                )
                .Where(x => x.Value != null)
                .ToList()
                .GroupJoin(
                    _dataContext.FORM_Forms,
                    form => form.Value.Name, 
                    dbforms => dbforms.FORM_Name, 
                    (form, gj) => new { form, gj }
                )
                .SelectMany(
                    e => 
                    e.gj.DefaultIfEmpty(), 
                    (e, dbForm) => new ImportSPCDTO
                    {
                        ImportObjects = e.form.Key,
                        Form = e.form.Value,
                        DbForm = dbForm
                    }
                );

            var result = new List<Result<ImportSPCDTO, WELRORAApplicationException>>();
            foreach (ImportSPCDTO importForm in importForms) {
                // No stored form with this name, so the import can go ahead as a new form.
                if (importForm.DbForm == null) { 
                    result.Add(Result<ImportSPCDTO, WELRORAApplicationException>.Ok(importForm));
                }
                else if(importForm != null) {
                    // A name clash is reported as a warning that still carries the DTO, so the
                    // caller can offer to merge it through `ImportAndMergeSPCForm`.
                    result.Add(
                        Result<ImportSPCDTO, WELRORAApplicationException>.ErrWithResult(
                            importForm, 
                            new WELRORAApplicationException(
                                $"A form with the name \"{importForm.Form.Name}\" exists. Merge this form with the existing?",
                                ErrorCategory.Warning
                            )
                        )
                    );
                }

            }

            return Task.FromResult(result.ToArray());
        }

        /// <summary>
        /// Creates a blank field with an empty name and `Field_NotSelected` control. It is added
        /// and saved under the lock so the database assigns its key. The entity is returned still
        /// attached to the context.
        /// </summary>
        public SharedClasses.ISPCFields InsertSPCField()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            SPCDatabase.FIELD_Fields newfield = new SPCDatabase.FIELD_Fields { FIELD_Name = "", FIELD_Control = (byte)Field_Control.Field_NotSelected };
            lock (syncObject)
            {
                _dataContext.AddObject("FIELD_Fields", newfield);
                SavePendingChanges();
            }
            return (SharedClasses.ISPCFields)newfield;
        }

        public SharedClasses.ISPCFormFields InsertSPCFormField(int formnr, int fieldnr, bool filter)
        {
            // Thin adapter; the cast throws if `InsertFormField` returns something that does not
            // implement the interface.
            return (SharedClasses.ISPCFormFields)InsertFormField(formnr, fieldnr, filter);
        }

        public SharedClasses.ISPCFieldItems InsertSPCFieldItem(int fieldnr)
        {
            return (SharedClasses.ISPCFieldItems)InsertFieldItem(fieldnr);
        }

        public SharedClasses.ISPCMethods InsertMethodObject(object methodSettings)
        {
            // Any argument that is not an `IMethod` yields null and inserts nothing.
            if (methodSettings is IMethod method_settings)
            {
                return InsertMethod(method_settings);
            }
            return null;
        }
        /// <summary>
        /// Insert a method as given by the settings (IMethod)
        /// The ISPCMethod object returned can have different content in different contexts
        /// </summary>
        /// <param name="method_settings">the method circoscriveing the DB changes</param>
        /// <returns></returns>
        public SharedClasses.ISPCMethods InsertMethod(IMethod method_settings)
        {
            // The new row's name is one more than `GetMaximumMethodNr` returns, so a maximum of 5
            // gives "Method 6". That name is written into the caller's settings object before it
            // is copied onto the entity.
            SPCDatabase.METH_Methods spc_method = new SPCDatabase.METH_Methods();
            method_settings.Name = String.Format("Method {0}", GetMaximumMethodNr() + 1);
            #region from CommonMethodSettings
            MethodCopyFromSetting(spc_method, method_settings);
            #endregion from CommonMethodSettings

            lock (syncObject)
            {
                _dataContext.AddObject("METH_Methods", spc_method);
                // `SaveChanges` fills `METH_MethodNr`. The entity is then detached, and the method
                // is read back by that number so callers get the provider's own view of the new
                // row.
                _dataContext.SaveChanges();
                _dataContext.Detach(spc_method);
            }
            return TryGetSPCMethodForMethodNr(spc_method.METH_MethodNr);
        }

        /// <summary>
        /// Builds a new method row from the stored settings of `spcmethod.MethodNr`, plus the
        /// automation flag and five properties taken directly from `spcmethod`. Unlike
        /// `InsertMethod`, the new entity stays attached after saving. Returns null for a null
        /// source.
        /// </summary>
        public SharedClasses.ISPCMethods CopyMethod(SharedClasses.ISPCMethods spcmethod, bool automation)
        {
            if (spcmethod == null) return null;
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            IMethod method_settings = GetMethodSettingFromMethodNr(spcmethod.MethodNr);
            SPCDatabase.METH_Methods spc_method =
                new SPCDatabase.METH_Methods
                {
                    METH_AutomationMethods = automation,
                    #region the below properties are copied from the command line switch
                    METH_AutoResultcode = spcmethod.AutoResultcode,
                    METH_ResultcodeGroupNr = spcmethod.ResultcodeGroupNr,
                    METH_ResultcodeIndex = spcmethod.ResultcodeIndex,
                    METH_SensorMaxForceRange = spcmethod.MaxForceRange,
                    METH_FormNr = spcmethod.FormNr
                    #endregion the below properties are copied from the command line switch
                };
            MethodCopyFromSetting(spc_method, method_settings);

            lock (syncObject)
            {
                _dataContext.AddObject("METH_Methods", spc_method);
                _dataContext.SaveChanges();
            }

            return TryGetSPCMethodForMethodNr(spc_method.METH_MethodNr);
        }

        public SharedClasses.ISPCMethods GetSPCMethodByNumber(int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Reads from the method view. The match is detached so later context saves do not
                // track it; null when no row has this number.
                View_METH_Methods spc_method = _dataContext.View_METH_Methods.Where(method => method.METH_MethodNr == methodNr).FirstOrDefault();
                if (spc_method != null)
                {
                    _dataContext.Detach(spc_method);
                }
                return spc_method;
            }
        }
        /// <summary>
        /// Attempts to find an existing user object with the specified name
        /// </summary>
        /// <param name="username">name of user</param>
        /// <returns>the user object if a user with such name instance exists</returns>
        public SharedClasses.ISPCUsers TryGetSPCUserFromUserName(string username)
        {
            // Null or empty names return null without querying.
            if (string.IsNullOrEmpty(username)) { return null; }
            return TryGetUserFromUserName(username);
        }

        public SharedClasses.ISPCResultcode InsertSPCResultcode(int groupnr)
        {
            return (SharedClasses.ISPCResultcode)InsertResultcode(groupnr);
        }

        public SharedClasses.ISPCResultcodeGroup InsertSPCResultcodeGroup(string descriptionname = "")
        {
            return (SharedClasses.ISPCResultcodeGroup)InsertResultcodeGroup(descriptionname);
        }

        public IMethod GetMethodSettingFromMethodNr(int methodNr)
        {
            SPCDatabase.METH_Methods method = TryGetMethodByNumber(methodNr, true);
            return GetMethodSetting(method);
        }

        public int CountMethodNameOccurence(string methodname)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Counts only non-automation methods with exactly this name; zero means the name
                // is unused among them.
                return _dataContext.METH_Methods.Where(method => (method.METH_MethodName == methodname && method.METH_AutomationMethods == false)).Count();
            }
        }

        public IMethod GetMethodSetting(SharedClasses.ISPCMethodHistory history)
        {
            // Only `MHIS_MethodHistory` instances get through the cast; any other implementation
            // is passed on as null.
            return GetMethodSetting(history as SPCDatabase.MHIS_MethodHistory);
        }

        public void AddMethodSensor(string sensorSerial, int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            // A row is added only when `CheckSensorSerialMethodNr` approves the pair.
            if (CheckSensorSerialMethodNr(sensorSerial, methodNr))
            {
                lock (syncObject)
                {
                    SPCDatabase.MSEN_MethodNotInSensor methodsensor = new SPCDatabase.MSEN_MethodNotInSensor { MSEN_SensorSerialNr = sensorSerial, MSEN_MethodNr = methodNr };
                    _dataContext.AddObject("MSEN_MethodNotInSensor", methodsensor);
                    // If saving throws, the detach is skipped and the exception goes to
                    // `Utils.HandleException` instead of the caller.
                    try
                    {
                        SavePendingChanges();
                        _dataContext.Detach(methodsensor);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
            }
        }

        public void DelMethodSensor(string sensorSerial, int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                IQueryable<SPCDatabase.MSEN_MethodNotInSensor> method_sensor =
                    _dataContext.MSEN_MethodNotInSensor
                        .Where(msen => msen.MSEN_SensorSerialNr == sensorSerial && msen.MSEN_MethodNr == methodNr);
                // Only the first matching row is deleted, even when several rows share this serial
                // and method number.
                if (method_sensor.Count() > 0)
                {
                    var firstSensor = method_sensor.FirstOrDefault();
                    if (firstSensor != null)
                    {
                        _dataContext.DeleteObject(firstSensor);
                        try
                        {
                            SavePendingChanges();
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every result code in `org_groupnr` into `copy_groupnr`. Each copy comes from
        /// `InsertResultcode`, receives eight values from its original, and everything is saved
        /// once at the end. Example: a source group with 3 codes adds 3 codes to the target group.
        /// </summary>
        public void CopyResultcodesFromTo(int org_groupnr, int copy_groupnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                List<SPCDatabase.RCOD_Resultcodes> org_rcods =
                    _dataContext.RCOD_Resultcodes.Where(rcode => rcode.RCOD_ResultcodeGroupNr == org_groupnr).ToList();
                foreach (SPCDatabase.RCOD_Resultcodes org_rcode in org_rcods)
                {
                    SPCDatabase.RCOD_Resultcodes copy_rcode = InsertResultcode(copy_groupnr);
                    copy_rcode.RCOD_ResultcodeAction = org_rcode.RCOD_ResultcodeAction;
                    copy_rcode.RCOD_ResultcodePercentage = org_rcode.RCOD_ResultcodePercentage;
                    copy_rcode.RCOD_ResultcodeDescription = org_rcode.RCOD_ResultcodeDescription;
                    copy_rcode.RCOD_AutogradePercentage = org_rcode.RCOD_AutogradePercentage;
                    copy_rcode.RCOD_AutogradeScript = org_rcode.RCOD_AutogradeScript;
                    copy_rcode.RCOD_CameraParameters = org_rcode.RCOD_CameraParameters;
                    copy_rcode.RCOD_StagePosition = org_rcode.RCOD_StagePosition;
                    copy_rcode.RCOD_Threshold = org_rcode.RCOD_Threshold;
                }
                SavePendingChanges();
            }
        }

        public void DeleteObject(object entity)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // Only form-field deletes are checked and logged; every other entity type is
                // deleted without a level check.
                if (entity is SPCDatabase.FFLD_FormFields ffld)
                {
                    Trace.WriteLine($"{Utils.Timestamp}====>Form field delete initiated for {ffld.FFLD_FormNr} and {ffld.FFLD_FieldNr},{ffld.FIELD_Fields?.FIELD_Name}, user: {_databaseFunctionalityParameters.CurrentUser?.Name}");
                    // With no current user the delete proceeds. With a user below `Engineer` it
                    // throws, and the `lock` statement still releases `syncObject`.
                    if (_databaseFunctionalityParameters.CurrentUser != null)
                    {
                        if (_databaseFunctionalityParameters.CurrentUser.OperatorLevel < EnOperatorLevel.Engineer)
                        {
                            throw new ApplicationException($"{Utils.Timestamp}====>Form field delete not permitted for {ffld.FFLD_FormNr} and {ffld.FFLD_FieldNr},{ffld.FIELD_Fields?.FIELD_Name}, user: {_databaseFunctionalityParameters.CurrentUser?.Name}");
                        }
                    }
                }
                _dataContext.DeleteObject(entity);
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Silently does nothing when the argument is null or no stored method has that number.
        /// </summary>
        public void DeleteSPCMethod(SharedClasses.ISPCMethods spcmethod)
        {
            if (spcmethod == null) return;
            SPCDatabase.METH_Methods spc_method = TryGetMethodByNumber(spcmethod.MethodNr, false);
            if (spc_method == null) return;
            DeleteMethod(spc_method);
        }

        public void SaveTesterSelection(SharedClasses.ISPCContainsFilteredForTester spcfilter, SharedClasses.ISPCTesterSettings spctester, bool enabled)
        {
            // Dispatch follows the object's runtime interfaces in this order, so an object that
            // implements several is handled only by the first match. Objects matching none are
            // ignored.
            if (spcfilter is SharedClasses.ISPCForms)
            {
                SaveTesterFormSelection(spcfilter as SharedClasses.ISPCForms, spctester, enabled);
            }
            else if (spcfilter is SharedClasses.ISPCFieldItems)
            {
                SaveTesterFieldItemSelection(spcfilter as SharedClasses.ISPCFieldItems, spctester, enabled);
            }
            else if (spcfilter is SharedClasses.ISPCMethods)
            {
                SaveTesterMethodSelection(spcfilter as SharedClasses.ISPCMethods, spctester, enabled);
            }
        }

        public void SaveUserGroupSelection(SharedClasses.ISPCContainsFilteredForUserGroup spcfilter, SharedClasses.ISPCUserGroups spcgroup, bool enabled)
        {
            // Only methods are handled; other filter types are ignored.
            if (spcfilter is SharedClasses.ISPCMethods)
            {
                SaveUserGroupMethodSelection(spcfilter as SharedClasses.ISPCMethods, spcgroup, enabled);
            }
        }

        public SharedClasses.ISPCSample GetLatestSPCSampleforMethod(int methodnr)
        {
            return GetLatestSampleforMethod(methodnr);
        }

        public SharedClasses.ISPCSample GetLatestSPCSampleforMethodandForm(int methodnr, int formnr,string testerSerialNr)
        {
            return GetLatestSampleforMethodandForm(methodnr, formnr, testerSerialNr);
        }

        /// <summary>
        /// Returns the newest sample, taken as the highest `SAMP_SampNr`, for the form. A form
        /// number of 0 returns null at once.
        /// </summary>
        public SharedClasses.ISPCSample GetLatestSPCSampleforFormNr(int formnr, string testerSerialNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (formnr == 0) return null;
            lock (syncObject)
            {
                #region the general form
                TSET_TesterSetting tsetting = TryGetTesterSettingFromSerialNr(testerSerialNr);
                // An unknown tester serial widens the search to samples from all testers; a known
                // one restricts it to that tester's setting number.
                if (tsetting == null)
                {
                    return _dataContext.SAMP_Samples
                        .OrderByDescending(samp => samp.SAMP_SampNr)
                        .Where(samp => samp.SAMP_FormNr == formnr)
                        .FirstOrDefault();
                }
                return _dataContext.SAMP_Samples
                    .OrderByDescending(samp => samp.SAMP_SampNr)
                    .Where(samp => samp.SAMP_FormNr == formnr &&
                        samp.SAMP_TesterSettingNr == tsetting.TSET_TesterSettingNr)
                    .FirstOrDefault();
                #endregion the general form
            }
        }

        public void Save()
        {
            SavePendingChanges();
        }

        /// <summary>
        /// Copies seven values from `spcmethod` and the settings from `methodsetting` onto the
        /// stored row, saves and detaches it. It then writes the type name, destructive flag, name
        /// and stored dates back onto `spcmethod`, so the caller's object matches what was saved.
        /// Null arguments or an unknown number return before anything is logged or changed.
        /// </summary>
        public void SaveSPCMethod(SharedClasses.ISPCMethods spcmethod, IMethod methodsetting)
        {
            if (spcmethod == null || methodsetting == null) return;
            SPCDatabase.METH_Methods spcmeth = TryGetMethodByNumber(spcmethod.MethodNr, false);
            if (spcmeth == null) return;
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                spcmeth.METH_AutomationMethods = spcmethod.AutomationMethod;
                spcmeth.METH_AutoResultcode = spcmethod.AutoResultcode;
                spcmeth.METH_FormNr = spcmethod.FormNr;
                spcmeth.METH_MethodOrderNr = spcmethod.OrderNr;
                spcmeth.METH_ResultcodeGroupNr = spcmethod.ResultcodeGroupNr;
                spcmeth.METH_ResultcodeIndex = spcmethod.ResultcodeIndex;
                spcmeth.METH_SensorMaxForceRange = spcmethod.MaxForceRange;

                // `MethodCopyFromSetting` runs after the direct assignments, so any value it also
                // sets takes precedence over them.
                MethodCopyFromSetting(spcmeth, methodsetting);
                SavePendingChanges();
                _dataContext.Detach(spcmeth);
                spcmethod.MethodType = methodsetting.MethodType.Name;
                spcmethod.Destructive = methodsetting.Destructive;
                spcmethod.MethodName = methodsetting.Name;
                // Dates are re-read by number after saving, so they reflect what the database now
                // holds.
                TryGetDatesandTimesfromMethodNr(spcmeth.METH_MethodNr, out int? created1, out int? created2, out int? modified1, out int? modified2);
                spcmethod.SetDateTime(created1, created2, modified1, modified2);
            }
        }


        #endregion ISPCDataProviderInterface
        #endregion interface implementations
    }
}
