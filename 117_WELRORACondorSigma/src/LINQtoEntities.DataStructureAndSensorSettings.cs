/*
 * Reads sample field items from the database context and reshapes them into nested dictionaries of
 * sample number to field number to field value. It also builds a flat export record keyed by
 * column names: ExportDataStructureDefinition creates every column with a default value, and
 * FillDataStructureDefinition then overwrites those values for one sample and measurement. It also
 * checks the sensor settings linked to a method against the force range of their assemblies, and
 * stores new sensor settings. Every database access is serialized on the shared syncObject lock.
 * FillDataStructureDefinition also relies on the instance fields latestMethodNr, latestHystorieNr,
 * latestMethodExport and the method value fields, and resets the first two when it finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.Tweezer;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.PluginModules;
using AutomationModel;
using System.Data.SqlClient;
using Xceed.Wpf.DataGrid.Export;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Print;
using WELRORA.PluggableDeviceFactory;
using AutomationConverter;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Security.Principal;
using WELRORA.Statistics;
using System.Printing;
using System.Windows.Controls;
using System.Management;
using WELRORA.SensorAssemblies;
using System.Data;
using WELRORA.ResultCodesCore;
using AutomationConverter.Text;
using System.IO.Ports;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.ComponentModel.Composition;
using WELRORA.SPCExport;
using WELRORA.SPCExportFormatter;
using WELRORA.CommunicationsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CommunicationsManaged.TCPIP;

namespace WELRORA.CondorSigma {
    /// <summary>
    /// Implementation of the ITesterRepository interface
    /// </summary>
    internal partial class LINQtoEntities : ITesterRepository, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Get the sample item for a specific sample number and field number
        /// </summary>
        /// <param name="samplenr">The sample number</param>
        /// <param name="fieldnr">The field number</param>
        /// <returns>The SITM_SampleFieldItems item or null</returns>
        public SITM_SampleFieldItems GetSampleItemforSampleNrFieldNr(int samplenr, int fieldnr) {
            // Tracing only happens when the trace switch has info level enabled, so the query
            // below runs the same either way.
            if (tsDatabaseActivity.TraceInfo) {
                LogSend(Utils45.GetNameOfCallingFunction("GetSampleItemforSampleNrFieldNr"));
            }
            // protect access to database..
            lock (syncObject) {
                // FirstOrDefault yields null when the sample has no item for that field; if
                // several rows match, the first one the query returns is used.
                return database.SITM_SampleFieldItems.Where(sitm => sitm.SITM_SampleNr == samplenr && sitm.SITM_FieldNr == fieldnr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Get all the sample field items as a dictionary (the first key is the sample number)
        /// </summary>
        /// <returns>The dictionary or null</returns>
        public Dictionary<int, Dictionary<int, string>> GetSampleFieldValuesAsDictionary() {
            Dictionary<int, Dictionary<int, string>> allsampleInfo = null;
            GetMaxFieldNr();
            allsampleInfo = null;
            List<View_FIELD_FITM_SITM> currentsampleinfo = null;
            lock (syncObject) {
                // ToList materializes the whole view while the lock is held, so the dictionary
                // building below runs on an in-memory list without holding syncObject.
                currentsampleinfo = database.View_FIELD_FITM_SITM.ToList();
            }
            if (currentsampleinfo != null) {
                allsampleInfo = new Dictionary<int, Dictionary<int, string>>();
                // Rows are grouped by sample number, for example rows (5,1,"A"), (5,2,"B"),
                // (7,1,"C") give {5:{1:"A",2:"B"}, 7:{1:"C"}}.
                foreach (View_FIELD_FITM_SITM sitm in currentsampleinfo) {
                    Dictionary<int, string> info = new Dictionary<int, string>();
                    // TryGetValue overwrites info, so on a hit info is the dictionary already
                    // stored for this sample and the new field is added to it in place.
                    if (!allsampleInfo.TryGetValue(sitm.SITM_SampleNr, out info)) {
                        info = new Dictionary<int, string>();
                        info.Add(sitm.SITM_FieldNr, sitm.FITM_Value);
                        allsampleInfo.Add(sitm.SITM_SampleNr, info);
                    }
                    else {
                        // A second row with the same sample and field number makes Dictionary.Add
                        // throw an ArgumentException, which is not caught here.
                        info.Add(sitm.SITM_FieldNr, sitm.FITM_Value);
                    }
                }
            }
            return allsampleInfo;
        }

        /// <summary>
        /// Get all the sample field items as a dictionary based on measurement list and a work sample.
        /// </summary>
        /// <param name="distinctvalues">The measurement list</param>
        /// <param name="workSample">The current work sample</param>
        /// <returns>The dictionary or null</returns>
        public Dictionary<int, Dictionary<int, string>> GetSampleFieldValuesAsDictionary(IEnumerable<MEAS_Measurements> distinctvalues, SAMP_Samples workSample) {
            Dictionary<int, Dictionary<int, string>> allsampleInfo = null;
            // The result stays null when the measurement list is null or empty and no work sample
            // is given; with a work sample it is at least an empty dictionary.
            if (distinctvalues != null && distinctvalues.Count() > 0) {
                allsampleInfo = new Dictionary<int, Dictionary<int, string>>();
                foreach (MEAS_Measurements m in distinctvalues) {
                    // Each measurement triggers its own query through the single-sample overload,
                    // which returns at most one key, the measurement's sample number.
                    Dictionary<int, Dictionary<int, string>> sampleInfo = GetSampleFieldValuesAsDictionary(m.MEAS_SampleNr);
                    if (sampleInfo != null) {
                        // add items from sampleinfo to allsampleinfo
                        foreach (KeyValuePair<int, Dictionary<int, string>> kvp in sampleInfo) {
                            // Add throws if a sample number already is a key, so each sample
                            // number in the measurement list must appear only once.
                            allsampleInfo.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
            if (workSample != null) {
                if (allsampleInfo == null) {
                    allsampleInfo = new Dictionary<int, Dictionary<int, string>>();
                }
                // The work sample is read the same way as the measurement samples, by its own
                // sample number.
                Dictionary<int, Dictionary<int, string>> sampleInfo = this.GetSampleFieldValuesAsDictionary(workSample.SAMP_SampNr);
                if (sampleInfo != null && sampleInfo.Count() > 0) {
                    foreach (KeyValuePair<int, Dictionary<int, string>> kvp in sampleInfo) {
                        // Entries already gathered from the measurements win; the work sample is
                        // only added when its sample number is not yet a key.
                        if (!allsampleInfo.ContainsKey(kvp.Key)) {
                            allsampleInfo.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
            return allsampleInfo;
        }

        /// <summary>
        /// Get the sample field items as a dictionary for a specific sample number
        /// </summary>
        /// <param name="sampleNr">The sample number</param>
        /// <returns>The dictionary or null</returns>
        public Dictionary<int, Dictionary<int, string>> GetSampleFieldValuesAsDictionary(int sampleNr) {
            Dictionary<int, Dictionary<int, string>> allsampleInfo = null;
            GetMaxFieldNr();
            List<View_FIELD_FITM_SITM> currentsampleinfo = null;
            lock (syncObject) {
                // The filter runs in the database, so only rows of the requested sample are loaded
                // while the lock is held.
                currentsampleinfo = database.View_FIELD_FITM_SITM.Where(sitm => sitm.SITM_SampleNr == sampleNr).ToList();
            }
            if (currentsampleinfo != null) {
                // The returned dictionary has either no key, when the sample has no field items,
                // or exactly the one key sampleNr.
                allsampleInfo = new Dictionary<int, Dictionary<int, string>>();
                foreach (View_FIELD_FITM_SITM sitm in currentsampleinfo) {
                    // Null rows are skipped; otherwise the grouping is the same as in the
                    // parameterless overload, so a duplicate field number throws there too.
                    if (sitm != null) {
                        Dictionary<int, string> info = new Dictionary<int, string>();
                        if (!allsampleInfo.TryGetValue(sitm.SITM_SampleNr, out info)) {
                            info = new Dictionary<int, string>();
                            info.Add(sitm.SITM_FieldNr, sitm.FITM_Value);
                            allsampleInfo.Add(sitm.SITM_SampleNr, info);
                        }
                        else {
                            info.Add(sitm.SITM_FieldNr, sitm.FITM_Value);
                        }
                    }
                }
            }
            return allsampleInfo;
        }

        #region ExportDataSet

        /// <summary>
        /// Export the data structure definition as a dictionary
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> ExportDataStructureDefinition() {
            if (tsDatabaseActivity.TraceInfo) {
                LogSend(Utils45.GetNameOfCallingFunction("ExportDataStructureDefinition"));
            }
            // Resetting the cached method number and export object makes the next fill look the
            // method up again instead of reusing one from an earlier export.
            latestMethodNr = 0;
            latestMethodExport = null;
            Dictionary<string, object> datastructure = new Dictionary<string, object>();
            // Each key is a column name and its value is the default that stays in place when the
            // fill finds no data for it, for example Sample_FormName stays "none" when the sample
            // has no form.
            datastructure.Add("Sample_Nr", 0);
            datastructure.Add("Sample_StartDateTime", DateTimeOffset.Now);
            datastructure.Add("Sample_EndDateTime", DateTimeOffset.Now);
            datastructure.Add("Sample_UserNr", null);
            datastructure.Add("Sample_UserName", "welrora");
            datastructure.Add("Sample_UserGroup", "serviceegineer");
            datastructure.Add("Sample_FormNr", 0);
            datastructure.Add("Sample_FormName", "none");
            datastructure.Add("Sample_Remark", null);
            datastructure.Add("Sample_Comparison", null);
            datastructure.Add("Sample_AutoPrint", false);
            datastructure.Add("Meas_SeqNr", 0);
            datastructure.Add("Meas_Counter", 0);
            datastructure.Add("Meas_StartDateTime", DateTimeOffset.Now);
            datastructure.Add("Meas_EndDateTime", DateTimeOffset.Now);
            datastructure.Add("Meas_MethodNr", 0);
            datastructure.Add("Meas_MethodOrderNr", 0);
            datastructure.Add("Meas_MethodHystorieNr", 0);
            datastructure.Add("Meas_MethodName", "none");
            datastructure.Add("Meas_MethodType", "unknown");
            datastructure.Add("Meas_MethodTestSpeed", 0);
            datastructure.Add("Meas_MethodTestDistance", 0);
            datastructure.Add("Meas_MethodTouchdownForce", null);
            datastructure.Add("Meas_MethodTouchdownDistance", null);
            datastructure.Add("Meas_MethodTouchdownSpeed", null);
            datastructure.Add("Meas_MethodShearheight", null);
            datastructure.Add("Meas_MethodFallbackForce", null);
            datastructure.Add("Meas_UserNr", null);
            datastructure.Add("Meas_UserName", "welrora");
            datastructure.Add("Meas_UserGroup", "serviceegineer");
            datastructure.Add("Meas_SensorName", "none");
            datastructure.Add("Meas_SensorSerial", "unknown");
            datastructure.Add("Meas_SensorType", "Pull");
            datastructure.Add("Meas_SensorRange", 0.0);
            datastructure.Add("Meas_TesterName", "unknown");
            datastructure.Add("Meas_TesterSerialNr", "unknown");
            datastructure.Add("Meas_TesterDescription", "unknown");
            datastructure.Add("Meas_TesterLocation", "unknown");
            datastructure.Add("Meas_TesterCode", "unknown");
            datastructure.Add("Meas_Remark", null);
            datastructure.Add("Meas_Disabled", false);
            datastructure.Add("Meas_AutomationNr", 0);
            datastructure.Add("Meas_AutomationName", null);
            datastructure.Add("Meas_ResultcodeNr", 0);
            datastructure.Add("Meas_ResultcodeIndexNr", 0);
            datastructure.Add("Meas_ResultcodeGroupNr", 0);
            datastructure.Add("Meas_ResultcodeName", 0);
            datastructure.Add("Meas_ResultcodeGroupName", 0);
            datastructure.Add("Meas_ResultcodePercentage", 0);
            datastructure.Add("Meas_ResultcodeAction", 0);
            // For every name of TestResultType three columns are added, so a name X gives
            // Result_CorrelationX with 1.0, Result_X with null and Result_PassFailX with true.
            foreach (string ttypename in Enum.GetNames(typeof(TestResultType))) {
                datastructure.Add("Result_Correlation" + ttypename, 1.0);
                datastructure.Add("Result_" + ttypename, null);
                datastructure.Add("Result_PassFail" + ttypename, true);
            }
            lock (syncObject) {
                // Field columns come from the database, so the set of keys depends on which fields
                // exist when this runs.
                ObjectSet<FIELD_Fields> fields = database.FIELD_Fields;
                if (fields != null) {
                    foreach (FIELD_Fields f in fields) {
                        // Each field adds three columns sharing its name as suffix: its value, its
                        // item number and its order number.
                        string fieldname = "Field_" + f.FIELD_Name;
                        string fielditemname = "FieldItemNr_" + f.FIELD_Name;
                        string fieldorder = "FieldOrderNr_" + f.FIELD_Name;
                        object dummy = null;
                        // The TryGetValue guards keep Add from throwing when two fields produce
                        // the same key or a key already exists; the first key wins and keeps its
                        // null default.
                        if (!datastructure.TryGetValue(fieldname, out dummy)) {
                            datastructure.Add(fieldname, null);
                        }
                        if (!datastructure.TryGetValue(fielditemname, out dummy)) {
                            datastructure.Add(fielditemname, null);
                        }
                        if (!datastructure.TryGetValue(fieldorder, out dummy)) {
                            datastructure.Add(fieldorder, null);
                        }
                    }
                }
                // The dictionary is returned from inside the lock, so the field enumeration
                // finishes before syncObject is released.
                return datastructure;
            }
        }

        /// <summary>
        /// Fill dataset definitino with measurement, sample information based on sample and measurement number
        /// </summary>
        /// <param name="datastructure">The dictionary structure defined by ExportDataStructureDefinition</param>
        /// <param name="sampleNr">The sample number</param>
        /// <param name="measNr">The measurement number</param>
        public void FillDataStructureDefinition(Dictionary<String, object> datastructure, int sampleNr, int measNr) {
            if (tsDatabaseActivity.TraceInfo) {
                LogSend(Utils45.GetNameOfCallingFunction("FillDataStructureDefinition"));
            }
            // A null structure returns before any lookup, and the method cache fields are then not
            // reset by the finally block.
            if (datastructure == null) {
                return;
            }
            // protect access to database..
            lock (syncObject) {
                try {
                    // Values are written only when the sample, the measurement and at least one
                    // measurement result exist; otherwise the structure keeps its prior values.
                    SAMP_Samples s = TryGetSampleFromNr(sampleNr);
                    if (s != null) {
                        MEAS_Measurements m = GetMeasurement(sampleNr, measNr);
                        if (m != null) {
                            List<WELRORA.SPCDatabase.MRES_MeasurementResults> resultslist = GetMeasurementResults(sampleNr, measNr);
                            if (resultslist != null && resultslist.Count() > 0) {
                                List<WELRORA.SPCDatabase.MRES_MeasurementResults> results = resultslist.ToList();
                                if (results != null) {
                                    // The indexer adds missing keys, so these fixed columns are
                                    // written even into a structure that did not come from
                                    // ExportDataStructureDefinition.
                                    datastructure["Sample_Nr"] = sampleNr;
                                    DateTimeOffset dto;
                                    if (s.SAMP_StartDate != null && s.SAMP_StartTime != null) {
                                        // Date and time are stored in separate columns and
                                        // combined into one DateTimeOffset; if either part is null
                                        // the default value from the definition is left.
                                        DatabaseSupport.DatabaseDateAndTime2DateTime(out dto, s.SAMP_StartDate.Value, s.SAMP_StartTime.Value);
                                        datastructure["Sample_StartDateTime"] = dto;
                                    }
                                    if (s.SAMP_EndDate != null && s.SAMP_EndTime != null) {
                                        DatabaseSupport.DatabaseDateAndTime2DateTime(out dto, s.SAMP_EndDate.Value, s.SAMP_EndTime.Value);
                                        datastructure["Sample_EndDateTime"] = dto;
                                    }
                                    // User columns are set only when the sample records a user
                                    // history number and that history row exists.
                                    if (s.SAMP_UserHistoryNr != null) {
                                        UHIS_UserHistory uh = this.TryGetUserHistoryFromNr(s.SAMP_UserHistoryNr.Value);
                                        if (uh != null) {
                                            datastructure["Sample_UserNr"] = uh.UHIS_UserNr;
                                            datastructure["Sample_UserName"] = uh.UHIS_UserName;
                                            datastructure["Sample_UserGroup"] = uh.UHIS_UserGroupName;
                                        }
                                    }
                                    if (s.SAMP_FormNr != null) {
                                        FORM_Forms f = this.TryGetFormNr(s.SAMP_FormNr.Value);
                                        if (f != null) {
                                            datastructure["Sample_FormNr"] = f.FORM_FormNr;
                                            datastructure["Sample_FormName"] = f.FORM_Name;
                                        }
                                    }
                                    datastructure["Sample_Remark"] = s.SAMP_Remark;
                                    datastructure["Sample_Comparison"] = s.SAMP_ComparisonValue;
                                    datastructure["Sample_AutoPrint"] = s.SAMP_AutoPrint;
                                    datastructure["Meas_SeqNr"] = measNr;
                                    // The counter comes from a separate lookup, while Meas_SeqNr
                                    // is the measurement number passed in by the caller.
                                    datastructure["Meas_Counter"] = GetMeasurementCounterInSample(sampleNr, measNr);
                                    if (m.MEAS_StartDate != null && m.MEAS_StartTime != null) {
                                        DatabaseSupport.DatabaseDateAndTime2DateTime(out dto, m.MEAS_StartDate.Value, m.MEAS_StartTime.Value);
                                        datastructure["Meas_StartDateTime"] = dto;
                                    }
                                    if (m.MEAS_EndDate != null && m.MEAS_EndTime != null) {
                                        DatabaseSupport.DatabaseDateAndTime2DateTime(out dto, m.MEAS_EndDate.Value, m.MEAS_EndTime.Value);
                                        datastructure["Meas_EndDateTime"] = dto;
                                    }
                                    // The history number is written as stored, possibly null,
                                    // while the method columns are reset to defaults so values
                                    // from an earlier fill don't remain.
                                    datastructure["Meas_MethodHystorieNr"] = m.MEAS_MethodHistoryNr;
                                    datastructure["Meas_MethodNr"] = 0;
                                    datastructure["Meas_MethodOrderNr"] = 0;
                                    datastructure["Meas_MethodName"] = "none";
                                    datastructure["Meas_MethodType"] = "unknown";
                                    // The method values (test speed, distance, touchdown,
                                    // fallback, shear height) are instance fields. They are
                                    // written to this measurement only when its method export
                                    // object is loaded; otherwise the default values are written.
                                    latestMethodExport = null;
                                    // After each call the finally block sets latestHystorieNr to
                                    // null, so a measurement with a history number normally
                                    // reaches this lookup; one without a history number leaves the
                                    // method defaults.
                                    if (m.MEAS_MethodHistoryNr != null && m.MEAS_MethodHistoryNr != latestHystorieNr) {
                                        latestHystorieNr = m.MEAS_MethodHistoryNr;
                                        MHIS_MethodHistory mh = TryGetMethodHistoryFromHistorynr(m.MEAS_MethodHistoryNr.Value);
                                        if (mh != null) {
                                            datastructure["Meas_MethodNr"] = mh.MHIS_MethodNr;
                                            datastructure["Meas_MethodOrderNr"] = mh.MHIS_MethodOrderNr;
                                            datastructure["Meas_MethodName"] = mh.MHIS_MethodName;
                                            datastructure["Meas_MethodType"] = mh.MHIS_MethodType;
                                            // A cached method number of 0 means no method is
                                            // loaded; the export object is taken from the live
                                            // method if it still exists, otherwise from the
                                            // history record.
                                            if (latestMethodNr == 0 || latestMethodNr != mh.MHIS_MethodNr) {
                                                METH_Methods method = TryGetMethodByNumber(mh.MHIS_MethodNr);
                                                if (method == null) {
                                                    latestMethodExport = GetMethodSetting(mh) as IMethodExport;
                                                }
                                                else {
                                                    latestMethodExport = GetMethodSetting(method) as IMethodExport;
                                                }
                                                // The method number is cached so a later history row
                                                // that points at the same method in this call does
                                                // not rebuild the export object.
                                                latestMethodNr = mh.MHIS_MethodNr;
                                            }
                                        }
                                        // This is skipped when mh is null, as no export object is
                                        // then loaded for this measurement.
                                        if (latestMethodExport != null) {
                                            testspeed = latestMethodExport.TestSpeed;
                                            testdistance = latestMethodExport.TestDistance;
                                            touchdownforce = latestMethodExport.TouchdownForce;
                                            touchdownspeed = latestMethodExport.TouchdownSpeed;
                                            touchdowndist = latestMethodExport.TouchdownDistance;
                                            fallbackforce = latestMethodExport.FallbackForce;
                                            // Only exports of the matching kind update the shear
                                            // height, pull height and pinch force fields; other
                                            // kinds leave those fields unchanged.
                                            IMethodExportShear ieshear = latestMethodExport as IMethodExportShear;
                                            if (ieshear != null) {
                                                shearheight = ieshear.ShearHeightDistance;
                                            }
                                            IMethodExportPull iepull = latestMethodExport as IMethodExportPull;
                                            if (iepull != null) {
                                                pullheight = iepull.PullHeightOffset;
                                            }
                                            IMethodExportPinch iepinch = latestMethodExport as IMethodExportPinch;
                                            if (iepinch != null) {
                                                pinchforce = iepinch.PinchForce;
                                            }
                                        }
                                    }
                                    // The cast to object gives both branches of the conditional a
                                    // common type, so numeric method values and the 0 or null
                                    // defaults can share one column.
                                    datastructure["Meas_MethodTestSpeed"] = latestMethodExport != null ? (object)testspeed : 0;
                                    datastructure["Meas_MethodTestDistance"] = latestMethodExport != null ? (object)testdistance : 0;
                                    datastructure["Meas_MethodTouchdownForce"] = latestMethodExport != null ? (object)touchdownforce : null;
                                    datastructure["Meas_MethodTouchdownDistance"] = latestMethodExport != null ? (object)touchdowndist : null;
                                    datastructure["Meas_MethodTouchdownSpeed"] = latestMethodExport != null ? (object)touchdownspeed : null;
                                    // The shear height column is filled only for shear exports, so
                                    // a pull method writes null here even though it has an export
                                    // object.
                                    datastructure["Meas_MethodShearheight"] = latestMethodExport is IMethodExportShear ? (object)shearheight : null;
                                    datastructure["Meas_MethodFallbackForce"] = latestMethodExport != null ? (object)fallbackforce : null;
                                    // The user history lookup uses the measurement's history
                                    // number directly, without a null check as for the sample
                                    // user.
                                    UHIS_UserHistory uuh = TryGetUserHistoryFromNr(m.MEAS_UserHistoryNr);
                                    if (uuh != null) {
                                        datastructure["Meas_UserNr"] = uuh.UHIS_UserNr;
                                        datastructure["Meas_UserName"] = uuh.UHIS_UserName;
                                        datastructure["Meas_UserGroup"] = uuh.UHIS_UserGroupName;
                                    }
                                    if (m.MEAS_SensorHistoryNr != null) {
                                        SHIS_SensorSettingHistory sh = TryGetSensorHistoryFromNumber(m.MEAS_SensorHistoryNr.Value);
                                        // The sensor columns are written only when both the
                                        // history row and the assembly are found, so they change
                                        // all together or not at all.
                                        ISensorAssembly sa = GetSensorAssemblyFromHistory(m.MEAS_SensorHistoryNr.Value);
                                        if ((sh != null) && (sa != null)) {
                                            datastructure["Meas_SensorName"] = sa.Name;
                                            datastructure["Meas_SensorSerial"] = sh.SHIS_SensorSerialNr;
                                            datastructure["Meas_SensorType"] = sa.GetSensorType().Name;
                                            datastructure["Meas_SensorRange"] = sa.GetForceRange();
                                        }
                                    }
                                    // Name and serial number come from the tester history;
                                    // description, location and code also need a tester setting
                                    // with that serial number.
                                    ITester tester = GetTesterFromHistory(m.MEAS_TesterHistoryNr);
                                    if (tester != null) {
                                        datastructure["Meas_TesterName"] = tester.Name;
                                        datastructure["Meas_TesterSerialNr"] = tester.SerialNumber;
                                        TSET_TesterSetting ts = TryGetTesterSettingFromSerialNr(tester.SerialNumber);
                                        if (ts != null) {
                                            datastructure["Meas_TesterDescription"] = ts.TSET_TesterDescription;
                                            datastructure["Meas_TesterLocation"] = ts.TSET_TesterLocation;
                                            datastructure["Meas_TesterCode"] = ts.TSET_TesterCode;
                                        }
                                    }
                                    datastructure["Meas_Remark"] = m.MEAS_Remark;
                                    datastructure["Meas_Disabled"] = m.MEAS_Disabled;
                                    if (m.MEAS_AutomationNr != null) {
                                        MACR_Automations ma = TryGetAutomation(m.MEAS_AutomationNr.Value);
                                        if (ma != null) {
                                            datastructure["Meas_AutomationNr"] = ma.MACR_AutomationNr;
                                            datastructure["Meas_AutomationName"] = ma.MACR_AutomationName;
                                        }
                                    }
                                    // This flag is set only when the result code's action is
                                    // NotApplicable, and it then forces every pass/fail column of
                                    // this measurement to false.
                                    bool isNoneOrSpoched = false;
                                    if (m.MEAS_ResultcodeIndex != null) {
                                        RCOD_Resultcodes rc = GetResultcodeByIndex(m.MEAS_ResultcodeIndex.Value);
                                        if (rc != null) {
                                            var rcg = GetResultcodeGroup(rc.RCOD_ResultcodeGroupNr);
                                            datastructure["Meas_ResultcodeNr"] = rc.RCOD_ResultcodeNr;
                                            datastructure["Meas_ResultcodeGroupNr"] = rc.RCOD_ResultcodeGroupNr;
                                            datastructure["Meas_ResultcodeIndexNr"] = rc.RCOD_ResultcodeIndex;
                                            datastructure["Meas_ResultcodeName"] = rc.RCOD_ResultcodeDescription;
                                            if (rcg != null) {
                                                datastructure["Meas_ResultcodeGroupName"] = rcg.RCGR_ResultcodeGroupDescription;
                                            }
                                            // The stored action number is cast to
                                            // ENResultCodeActions and written as the enum value,
                                            // not as the raw number.
                                            ENResultCodeActions resultcodeaction = (ENResultCodeActions)rc.RCOD_ResultcodeAction;
                                            datastructure["Meas_ResultcodeAction"] = resultcodeaction;
                                            if (resultcodeaction == ENResultCodeActions.NotApplicable) {
                                                isNoneOrSpoched = true;
                                            }
                                            // The percentage is written only when the result code
                                            // is found, so a measurement without one keeps the
                                            // default 0.
                                            datastructure["Meas_ResultcodePercentage"] = m.MEAS_Percentage;
                                        }
                                    }
                                    // Each TestResultType value is matched against the results by
                                    // result number; with no match the correlation is 1.0 and the
                                    // result is null.
                                    foreach (Object ttypval in Enum.GetValues(typeof(TestResultType))) {
                                        string column_correlation_name = "Result_Correlation" + ttypval;
                                        string column_result_name = "Result_" + ttypval;
                                        string column_passfail_name = "Result_PassFail" + ttypval;
                                        // Find returns the first result whose number equals the
                                        // enum value, or null when the measurement has none of
                                        // this type.
                                        var res = results.Find(r => (r.MRES_ResultNr == (byte)ttypval));
                                        object dummy = null;
                                        // Only result columns that already exist in the structure
                                        // are written, so a caller can drop columns from the
                                        // definition to leave them out.
                                        if (datastructure.TryGetValue(column_correlation_name, out dummy)) {
                                            if (res == null) {
                                                datastructure[column_correlation_name] = 1.0;
                                            }
                                            else {
                                                datastructure[column_correlation_name] = res.MRES_Correlation;
                                            }
                                        }
                                        if (datastructure.TryGetValue(column_result_name, out dummy)) {
                                            if (res == null) {
                                                datastructure[column_result_name] = null;
                                            }
                                            else {
                                                datastructure[column_result_name] = res.MRES_Result;
                                            }
                                        }
                                        if (datastructure.TryGetValue(column_passfail_name, out dummy)) {
                                            if (isNoneOrSpoched) {
                                                datastructure[column_passfail_name] = false;
                                            }
                                            else {
                                                // Pass is the default and is replaced only when a
                                                // result exists and the export object implements
                                                // IMethod with SPC warnings; the stored value is the
                                                // inverse of CheckIfValueIsFail for sample
                                                // statistics.
                                                datastructure[column_passfail_name] = true;
                                                if (res != null && (latestMethodExport != null)) {
                                                    IMethod lme = latestMethodExport as IMethod;
                                                    if (lme != null) {
                                                        SPCWarnings spcWarnings = lme.SPCWarnings;
                                                        if (spcWarnings != null) {
                                                            datastructure[column_passfail_name] = !spcWarnings.CheckIfValueIsFail(res.MRES_Result, res.MRES_Correlation, (TestResultType)ttypval, StatisticsType.Sample);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Field columns are refreshed for every field defined in the
                                    // database at the time of the fill, not at the time of the
                                    // definition.
                                    ObjectSet<FIELD_Fields> fields = database.FIELD_Fields;
                                    if (fields != null) {
                                        foreach (FIELD_Fields f in fields) {
                                            string fieldname = "Field_" + f.FIELD_Name;
                                            string fielditemname = "FieldItemNr_" + f.FIELD_Name;
                                            string fieldorder = "FieldOrderNr_" + f.FIELD_Name;
                                            object dummy1 = null, dummy2 = null, dummy3 = null;
                                            bool field1 = datastructure.TryGetValue(fieldname, out dummy1);
                                            bool field2 = datastructure.TryGetValue(fielditemname, out dummy2);
                                            bool field3 = datastructure.TryGetValue(fieldorder, out dummy3);
                                            // If any of a field's three columns exists, all three
                                            // are set to null first, which adds missing ones;
                                            // keeping only Field_X thus also adds FieldItemNr_X
                                            // and FieldOrderNr_X as null.
                                            if (field1 || field2 || field3) {
                                                datastructure[fieldname] = null;
                                                datastructure[fielditemname] = null;
                                                datastructure[fieldorder] = null;
                                                // The sample's chosen item for this field is looked
                                                // up first and then resolved to the field item that
                                                // holds its value, item number and order number.
                                                SITM_SampleFieldItems sitm = GetSampleItemforSampleNrFieldNr(sampleNr, f.FIELD_FieldNr);
                                                if (sitm != null) {
                                                    FITM_FieldItems fitm = GetFieldItem(f.FIELD_FieldNr, sitm.SITM_ItemNr);
                                                    if (fitm != null) {
                                                        // Only the columns that existed before the reset get
                                                        // a value, so added columns stay null.
                                                        if (field1) {
                                                            datastructure[fieldname] = fitm.FITM_Value;
                                                        }
                                                        if (field2) {
                                                            datastructure[fielditemname] = fitm.FITM_ItemNr;
                                                        }
                                                        if (field3) {
                                                            datastructure[fieldorder] = fitm.FITM_IndexNr;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc) {
                    // Any exception is logged and swallowed, so the caller may get a partly filled
                    // structure with no sign of the failure.
                    LogSend("FillDataStructureDefinition", exc);
                }
                finally {
                    // Resetting the cache fields makes the next call look the method history up
                    // again; latestMethodExport is not reset here and keeps its last value.
                    this.latestMethodNr = 0;
                    this.latestHystorieNr = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Verify existing sensor/ methods associations vs the current sensor settings
        /// </summary>
        /// <param name="method">the measurement method to verify</param>
        public void VerifySensorSettings(METH_Methods method) {
            if (tsDatabaseActivity.TraceVerbose) {
                LogSend(Utils45.GetNameOfCallingFunction("VerifySensorSettings"));
            }
            // protect access to database..
            lock (syncObject) {
                // The query is deferred and is enumerated inside the lock; the method must not be
                // null since its number is read to build the filter.
                IEnumerable<SSET_SensorSetting> sensorsettings = database.SSET_SensorSetting.Where(sset => sset.SSET_MethodNr == method.METH_MethodNr);
                foreach (SSET_SensorSetting sset in sensorsettings) {
                    ISensorAssembly assembly = this.GetSensorAssemblyFromSensorSetting(sset);
                    if (assembly != null) {
                        double assemblyrange = assembly.GetForceRange();
                        // A setting is reassigned only when the method has a maximum force range
                        // and it differs from the assembly range, for example a range of 50
                        // against a 100 assembly; a null range leaves all settings as they are.
                        if (method.METH_SensorMaxForceRange != null && (method.METH_SensorMaxForceRange != assemblyrange)) {
                            sset.SSET_MethodNr = null;
                            // The replacement method number comes from
                            // GetFirstValidMethodforAssembly with false as its second argument,
                            // and the calibration change flag is cleared with it.
                            var firstmethodnr = GetFirstValidMethodforAssembly(assembly, false);
                            sset.SSET_MethodNr = firstmethodnr;
                            sset.SSET_CalibrationChange = false;
                        }
                    }
                }
                // SavePendingChanges stores every pending change in the context, not only the
                // settings changed by this loop.
                this.SavePendingChanges();
            }
        }

        /// <summary>
        /// Adds a new sensor setting to the database based on the sensor assembly.
        /// </summary>
        /// <param name="sensor_assembly">The sensor assembly</param>
        /// <param name="calibration_measurements">Calibration measurements related to the sensor setting</param>
        /// <returns>The item added to sensor settings</returns>
        public SSET_SensorSetting AddSensorSetting(ISensorAssembly sensor_assembly, CalibrationMeasurements calibration_measurements) {
            if (tsDatabaseActivity.TraceVerbose) {
                LogSend(Utils45.GetNameOfCallingFunction("AddSensorSetting"));
            }
            // protect access to database..
            lock (syncObject) {
                SSET_SensorSetting sset = new SSET_SensorSetting();
                // The calibration change flag starts as false for every new setting.
                sset.SSET_CalibrationChange = false;
                // For an invalid assembly the new setting is returned without serial number or
                // sensor object and is neither added nor saved.
                if (sensor_assembly.IsValid()) {
                    ISensor sensor = sensor_assembly.Sensor;
                    if (sensor != null) {
                        sset.SSET_SensorSerialNr = sensor.SerialNumber;
                    }
                    // The assembly is written as XML with type information under a SensorAssembly
                    // element and stored as bytes in the setting.
                    sset.SSET_SensorObject = Utils.StringToByteArray(XmlUtils.XmlWriteWithTypeInfo("SensorAssembly", sensor_assembly as System.Xml.Serialization.IXmlSerializable));
                    // The setting returned by this call replaces sset, and that returned object is
                    // what gets added, saved and returned to the caller.
                    sset = SetCalibrationMeasurementsFromSensorSetting(sset, sensor_assembly, calibration_measurements);
                    lock (syncObject) {
                        // The setting is added by its entity set name and saved at once, while the
                        // outer lock on syncObject is still held.
                        database.AddObject("SSET_SensorSetting", sset);
                        this.SavePendingChanges();
                    }
                }
                // The caller always receives a setting object, whether or not it was stored in the
                // database.
                return sset;
            }
        }
    }
}
