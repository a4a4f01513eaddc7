/*
 * Builds a flat, string-keyed record of one measurement for export or reporting. It also stores
 * and reads back sensor-setting rows. FillDataStructureDefinition loads the sample and measurement
 * rows and writes their data, plus the method, sensor, tester, result-code, position, SPC result
 * and user field data, into a dictionary that the caller supplies. Some keys are written only when
 * the caller has already placed them in that dictionary. Method data and the pass/fail counts are
 * kept in instance fields between calls, so successive calls depend on each other. The
 * sensor-setting members create, find and re-point SSET rows, and decode the XML stored in them
 * into sensor assemblies and position vectors. Most members hold syncObject while they touch
 * _dataContext.
 */
using UtilsManaged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data.Entity.Core.EntityClient;
using WELRORA.SPCDatabase;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.WafermapBitmapManipulation;
using WELRORA.SharedClasses.ResultCodes;
using WELRORA.ResultCodesCore;
using IMethodExport = WELRORA.SigmaInterfaces.IMethodExport;
using IMethodExportShear = WELRORA.SigmaInterfaces.IMethodExportShear;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, WELRORA.SigmaInterfaces.ISupportsGetOverView, WELRORA.SigmaInterfaces.ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        #region Public_Functions
        /// <summary>
        /// Writes into the caller's dictionary only when the sample exists, the measurement exists
        /// and the measurement has at least one SPC result. Otherwise the dictionary is left
        /// exactly as passed in. The dictionary is never cleared, so a key that is skipped on this
        /// call keeps whatever value an earlier call or the caller left in it. Metadata keys are
        /// always added or overwritten. Result_*, Result_PassFail*, Result_Correlation* and Field_*
        /// keys are filled only if the caller has already put them in the dictionary, so the
        /// caller's keys act as the list of requested values.
        /// </summary>
        public void FillDataStructureDefinition(Dictionary<string, object> datastructure, int sampleNr, int measNr)
        {
            // Tracing happens before the null check, so even a call with a null dictionary is
            // logged.
            if (tsDatabaseActivity.TraceInfo)
                LogSend(Utils45.GetNameOfCallingFunction());

            if (datastructure == null)
                return;

            // The whole fill runs under the lock because it reads and updates instance state
            // shared across calls: the cached method fields, the test-parameter fields and the
            // pass/fail counters.
            lock (syncObject)
            {
                SAMP_Samples sample = TryGetSampleFromNr(sampleNr);
                if (sample != null)
                {
                    MEAS_Measurements meas = GetMeasurement(sampleNr, measNr);
                    if (meas != null)
                    {
                        var spcresults = meas.SPCMeasurementResults;
                        // Count() enumerates the results. A measurement with zero SPC results
                        // produces no output at all, not even Sample_Nr.
                        if (spcresults != null && spcresults.Count() > 0)
                        {
                            var resultlist = spcresults.ToList();
                            if (resultlist != null)
                            {
                                datastructure["Sample_Nr"] = sampleNr;

                                // The database stores date and time in separate columns. Both must
                                // be non-null before they are combined into one DateTimeOffset; if
                                // either is missing, the key is not written.
                                if (sample.SAMP_StartDate != null && sample.SAMP_StartTime != null)
                                {
                                    DateTimeOffset samples_startdt = default(DateTimeOffset);
                                    UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(ref samples_startdt, (sample.SAMP_StartDate.Value), (sample.SAMP_StartTime.Value));
                                    datastructure["Sample_StartDateTime"] = samples_startdt;
                                }

                                if (sample.SAMP_EndDate != null && sample.SAMP_EndTime != null)
                                {
                                    DateTimeOffset sampleenddt = default(DateTimeOffset);
                                    UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(ref sampleenddt, (sample.SAMP_EndDate.Value), (sample.SAMP_EndTime.Value));
                                    datastructure["Sample_EndDateTime"] = sampleenddt;
                                }

                                // The sample's user comes from the sample's own user-history
                                // navigation. The measurement's user is resolved separately
                                // further down.
                                UHIS_UserHistory uhis = sample.UHIS_UserHistory;
                                if (uhis != null)
                                {
                                    datastructure["Sample_UserNr"] = uhis.UHIS_UserNr;
                                    datastructure["Sample_UserName"] = uhis.UHIS_UserName;
                                    datastructure["Sample_UserGroup"] = uhis.UHIS_UserGroupName;
                                }

                                // Form keys need both a form number on the sample and a resolvable
                                // navigation row.
                                if (sample.SAMP_FormNr != null)
                                {
                                    FORM_Forms form = sample.FORM_Forms;
                                    if (form != null)
                                    {
                                        datastructure["Sample_FormNr"] = form.FORM_FormNr;
                                        datastructure["Sample_FormName"] = form.FORM_Name;
                                    }
                                }

                                datastructure["Sample_Remark"] = sample.SAMP_Remark;
                                datastructure["Sample_Comparison"] = sample.SAMP_ComparisonValue;
                                datastructure["Sample_AutoPrint"] = sample.SAMP_AutoPrint;

                                datastructure["Meas_SeqNr"] = measNr;

                                // Meas_Counter is the measurement's position within its sample's
                                // series. The same value later decides when the pass/fail counters
                                // are reset.
                                int measurementcounterinsample = GetMeasurementCounterInSample(sampleNr, measNr);
                                datastructure["Meas_Counter"] = measurementcounterinsample; //counter in the measurementseries

                                if (meas.MEAS_StartDate != null && meas.MEAS_StartTime != null)
                                {
                                    DateTimeOffset measstartdt = default(DateTimeOffset);
                                    UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(ref measstartdt, (meas.MEAS_StartDate.Value), (meas.MEAS_StartTime.Value));
                                    datastructure["Meas_StartDateTime"] = measstartdt;
                                }

                                if (meas.MEAS_EndDate != null && meas.MEAS_EndTime != null)
                                {
                                    DateTimeOffset measenddt = default(DateTimeOffset);
                                    UtilsSQLServer.DateTimeConversions.DatabaseDateAndTime2DateTime(ref measenddt, (meas.MEAS_EndDate.Value), (meas.MEAS_EndTime.Value));
                                    datastructure["Meas_EndDateTime"] = measenddt;
                                }
                                datastructure["Meas_TestTime"] = meas.MEAS_TestTime;

                                datastructure["Meas_MethodHistoryNr"] = meas.MEAS_MethodHistoryNr;
                                // Method data is reloaded only when the method history number
                                // differs from the cached one. For example, three consecutive
                                // measurements all using history 7 load the method once, and the
                                // next two calls reuse latestMethod and the cached name, type and
                                // numbers.
                                if (latestmethodHystoryNr == null || (int)latestmethodHystoryNr != meas.MEAS_MethodHistoryNr)
                                {
                                    latestmethodHystoryNr = meas.MEAS_MethodHistoryNr;
                                    MHIS_MethodHistory metHistory = meas.MHIS_MethodHistory;
                                    // latestMethod is cleared before the lookup, so a measurement
                                    // without a history row leaves it null. The cached number,
                                    // name, type and order fields are reassigned only when a
                                    // history row is found.
                                    latestMethod = null;
                                    if (metHistory != null)
                                    {
                                        // The live method with this number is preferred. If it
                                        // cannot be found, the settings are rebuilt from the
                                        // history row instead.
                                        METH_Methods method = TryGetMethodByNumber(metHistory.MethodNr, true);
                                        if (method == null) // try get from history 
                                        {
                                            latestMethod = GetMethodSetting(metHistory);
                                        }
                                        else
                                        {
                                            latestMethod = GetMethodSetting(method);
                                        }
                                        latestMethodNr = metHistory.MethodNr;
                                        latestmethodname = metHistory.MethodName;
                                        latestmethodtype = metHistory.MethodType;
                                        latestmethodOrderNr = metHistory.MethodOrderNr;

                                    }
                                }

                                // These keys come from the cache, so they are written whenever any
                                // history number has been cached, including one cached on an
                                // earlier call.
                                if (latestmethodHystoryNr != null)
                                {
                                    datastructure["Meas_MethodNr"] = latestMethodNr;
                                    datastructure["Meas_MethodOrderNr"] = latestmethodOrderNr;
                                    datastructure["Meas_MethodName"] = latestmethodname;
                                    datastructure["Meas_MethodType"] = latestmethodtype;
                                }

                                // The test parameters are fields. They take the values of the
                                // cached method when it exposes IMethodExport, and the default
                                // values otherwise; shear height is null for methods without shear.
                                var casttovalid = latestMethod as IMethodExport;
                                if (casttovalid != null)
                                {
                                    testspeed = casttovalid.TestSpeed;
                                    testdistance = casttovalid.TestDistance;
                                    touchdownforce = casttovalid.TouchdownForce;
                                    touchdownspeed = casttovalid.TouchdownSpeed;
                                    touchdowndist = casttovalid.TouchdownDistance;
                                    fallbackforce = casttovalid.FallbackForce;
                                    cleansurfacespeed = casttovalid.CleanSurfaceSpeed;
                                    cleansurfacedist = casttovalid.CleanSurfaceDistance;
                                    var casttoshearvalid = casttovalid as IMethodExportShear;
                                    shearheight = casttoshearvalid?.ShearHeightDistance;
                                }
                                else
                                {
                                    testspeed = testdistance = 0;
                                    touchdownforce = touchdownspeed = touchdowndist = fallbackforce = shearheight = cleansurfacespeed = cleansurfacedist = null;
                                }
                                datastructure["Meas_MethodTestSpeed"] = testspeed;
                                datastructure["Meas_MethodTestDistance"] = testdistance;
                                datastructure["Meas_MethodTouchdownForce"] = touchdownforce;
                                datastructure["Meas_MethodTouchdownDistance"] = touchdowndist;
                                datastructure["Meas_MethodTouchdownSpeed"] = touchdownspeed;
                                datastructure["Meas_MethodShearheight"] = shearheight;
                                datastructure["Meas_MethodFallbackForce"] = fallbackforce;
                                datastructure["Meas_MethodOvertravelSpeed"] = cleansurfacespeed;
                                datastructure["Meas_MethodOvertravelDistance"] = cleansurfacedist;

                                // Pressure parameters are written only for methods that carry
                                // surface parameters. The value is null when pressure measurement
                                // is off, and line breaks are removed so the stored text is a
                                // single line.
                                var surfaceparmsmeth = latestMethod as IMethodWithSurfaceParameters;
                                if (surfaceparmsmeth != null)
                                {
                                    datastructure["Meas_MethodPressureParameters"] = surfaceparmsmeth.MeasurePressure
                                        ? surfaceparmsmeth.SurfaceParameters?.ToString()?.Replace(System.Environment.NewLine, string.Empty)
                                        : null;
                                }

                                // Slope parameters follow the same pattern: the key is present
                                // only for slope-capable methods, and the value is null when slope
                                // measurement is off.
                                var slopeparamsmeth = latestMethod as IMethodWithSlopeParameters;
                                if (slopeparamsmeth != null)
                                {
                                    datastructure["Meas_MethodSlopeParameters"] = slopeparamsmeth.MeasureSlope
                                        ? slopeparamsmeth.SlopeParameters.ToString()
                                        : null;
                                }

                                // This key is always written. It is null when the method is not a
                                // bond-tester method or has no graph settings.
                                datastructure["Meas_MethodGraphSettings"] = (latestMethod as IMethodRequiringBondTester)?.MeasurementGraphSettings?.ToString();

                                if (meas.MEAS_UserHistoryNr != null)
                                {
                                    // The measurement's own user history is looked up by number.
                                    // It can differ from the user who started the sample.
                                    UHIS_UserHistory uh = TryGetUserHistoryFromNr((int)meas.MEAS_UserHistoryNr);
                                    if (uh != null)
                                    {
                                        datastructure["Meas_UserNr"] = uh.UHIS_UserNr;
                                        datastructure["Meas_UserName"] = uh.UHIS_UserName;
                                        datastructure["Meas_UserGroup"] = uh.UHIS_UserGroupName;
                                    }
                                }

                                datastructure["Meas_CurrentNrTests"] = meas.MEAS_ToolCounter;

                                // The sensor serial is written whenever a history row exists. The
                                // serial is then stripped of spaces before the machine-parameter
                                // lookup and before the comparison with the assembly. For example,
                                // a stored "AB 12" is looked up as "AB12", and the assembly must
                                // report "AB12" to match.
                                if (meas.MEAS_SensorHistoryNr != null)
                                {
                                    SHIS_SensorSettingHistory sh = meas.SHIS_SensorSettingHistory;
                                    if (sh != null)
                                    {
                                        string serialnr = sh.SensorSerialNr;
                                        datastructure["Meas_SensorSerial"] = serialnr; //always put the serial nr out even if no sensorsetting exists
                                        if (serialnr != null)
                                        {
                                            serialnr = serialnr.Replace(" ", string.Empty);
                                            var sensorinfo = machineParameters.GetSensorSpecificInfo(serialnr);
                                            if (sensorinfo != null)
                                            {
                                                datastructure["Meas_AllowedNrTests"] = sensorinfo.AllowedNrOfTests;
                                            }
                                        }
                                        ISensorAssembly sensor = GetSensorAssemblyFromHistory((int)meas.MEAS_SensorHistoryNr);
                                        // Sensor name, type and range are written only when the
                                        // assembly rebuilt from history carries the same,
                                        // space-stripped serial. The type is written only for an
                                        // assembly that reports itself valid.
                                        if (sensor != null && sensor.Sensor != null && sensor.Sensor.SerialNumber == serialnr)
                                        {
                                            datastructure["Meas_SensorName"] = sensor.Name;
                                            if (sensor.IsValid())
                                                datastructure["Meas_SensorType"] = sensor.GetSensorType().Name;
                                            datastructure["Meas_SensorRange"] = sensor.GetForceRange();

                                        }
                                    }
                                }

                                if (meas.MEAS_TesterHistoryNr != null)
                                {
                                    // Description, location and code come from the tester-setting
                                    // row found by the tester's serial number. If no such row
                                    // exists, only the name and serial are written.
                                    ITester tester = GetTesterFromHistory((int)meas.MEAS_TesterHistoryNr);
                                    if (tester != null)
                                    {
                                        datastructure["Meas_TesterName"] = tester.Name;
                                        datastructure["Meas_TesterSerialNr"] = tester.SerialNumber;
                                        {
                                            TSET_TesterSetting ts = TryGetTesterSettingFromSerialNr(tester.SerialNumber);
                                            if (ts != null)
                                            {
                                                datastructure["Meas_TesterDescription"] = ts.TSET_TesterDescription;
                                                datastructure["Meas_TesterLocation"] = ts.TSET_TesterLocation;
                                                datastructure["Meas_TesterCode"] = ts.TSET_TesterCode;
                                            }
                                        }
                                    }
                                }

                                datastructure["Meas_Remark"] = meas.MEAS_Remark;
                                datastructure["Meas_Designation"] = meas.MEAS_AutomationDesignation;
                                datastructure["Meas_MatrixLocation"] = meas.MEAS_MatrixLocationsIdentifier;
                                datastructure["Meas_Disabled"] = meas.MEAS_Disabled;
                                if (meas.MEAS_AutomationNr != null)
                                {

                                    MACR_Automations automation = TryGetAutomation((int)meas.MEAS_AutomationNr);

                                    if (automation != null)
                                    {
                                        datastructure["Meas_AutomationNr"] = automation.MACR_AutomationNr;
                                        datastructure["Meas_AutomationName"] = automation.MACR_AutomationName;
                                        datastructure["Meas_AutomationRemark"] = automation.MACR_Automationremark;

                                    }
                                }

                                // This flag collects failure from two sources: a result code whose
                                // action is Failed, and any requested pass/fail check that fails.
                                bool meas_failed = false;

                                if (meas.MEAS_ResultcodeIndex != null)
                                {
                                    RCOD_Resultcodes resultcode = GetResultcodeByIndex((int)meas.MEAS_ResultcodeIndex);
                                    if (resultcode != null)
                                    {
                                        datastructure["Meas_ResultcodeNr"] = resultcode.RCOD_ResultcodeNr;
                                        datastructure["Meas_ResultcodeGroupNr"] = resultcode.RCOD_ResultcodeGroupNr;
                                        datastructure["Meas_ResultcodeIndexNr"] = resultcode.RCOD_ResultcodeIndex;
                                        datastructure["Meas_ResultcodeName"] = resultcode.RCOD_ResultcodeDescription;
                                        RCGR_ResultcodeGroups group = GetResultcodeGroup(resultcode.RCOD_ResultcodeGroupNr);
                                        if (group != null)
                                        {
                                            datastructure["Meas_ResultcodeGroupName"] = group.RCGR_ResultcodeGroupDescription;
                                        }
                                        // The stored action integer is cast directly to the enum
                                        // and exported as the enum value.
                                        ENResultCodeActions action = (ENResultCodeActions)resultcode.RCOD_ResultcodeAction;
                                        datastructure["Meas_ResultcodeAction"] = action;
                                        //detect wether its a fail:
                                        if (action == ENResultCodeActions.Failed)
                                        {
                                            meas_failed = true;
                                        }

                                        // The percentage is written only when the result code row
                                        // resolves.
                                        datastructure["Meas_ResultcodePercentage"] = meas.MEAS_Percentage;
                                    }
                                }

                                // All eight position keys are written whatever this call returns,
                                // using the nullable values it puts out.
                                TryGetMeasurementPosition(
                                    meas,
                                    out double? posX,
                                    out double? posY,
                                    out double? posZ,
                                    out double? posP,
                                    out double? reIPosX,
                                    out double? reIPosY,
                                    out double? reIPosZ,
                                    out double? reIPosP);

                                datastructure["Meas_XPos"] = posX;
                                datastructure["Meas_YPos"] = posY;
                                datastructure["Meas_ZPos"] = posZ;
                                datastructure["Meas_PPos"] = posP;
                                datastructure["Meas_ReIXPos"] = reIPosX;
                                datastructure["Meas_ReIYPos"] = reIPosY;
                                datastructure["Meas_ReIZPos"] = reIPosZ;
                                datastructure["Meas_ReIPPos"] = reIPosP;


                                // Each member of TestResultType yields three candidate keys named
                                // after the member. The result is matched by ResultNr against the
                                // member's byte value. For example, a member named X with value 2
                                // fills "Result_X" from the result whose ResultNr is 2.
                                TestResultType[] ttypes = (TestResultType[])Enum.GetValues(typeof(TestResultType));

                                foreach (var ttypval in ttypes)
                                {
                                    var correlation_string = "Result_Correlation" + ttypval.ToString();
                                    var result_string = "Result_" + ttypval.ToString();
                                    var resultpassfail_string = "Result_PassFail" + ttypval.ToString();
                                    var resultneeded = resultlist.Find(r => r.ResultNr == (byte)ttypval);
                                    if (datastructure.TryGetValue(correlation_string, out _))
                                    {
                                        if (resultneeded == null)
                                        {
                                            // When no result exists for this type, a requested
                                            // correlation is set to 1.0 rather than left unset.
                                            datastructure[correlation_string] = 1.0; //dummy
                                        }
                                        else
                                        {
                                            datastructure[correlation_string] = resultneeded.Correlation;
                                        }
                                    }
                                    if (datastructure.TryGetValue(result_string, out _))
                                    {
                                        if (resultneeded == null)
                                        {
                                            // When a result value is requested but missing, the
                                            // value and all six limit keys are set to null, even
                                            // if the caller did not request the limit keys.
                                            datastructure[result_string] = null;
                                            datastructure[result_string + "_LFL"] = null;
                                            datastructure[result_string + "_UFL"] = null;
                                            datastructure[result_string + "_LSL"] = null;
                                            datastructure[result_string + "_USL"] = null;
                                            datastructure[result_string + "_LCL"] = null;
                                            datastructure[result_string + "_UCL"] = null;
                                        }
                                        else
                                        {
                                            datastructure[result_string] = resultneeded.CorrelatedResult;
                                            datastructure[result_string + "_LFL"] = resultneeded.LFL;
                                            datastructure[result_string + "_UFL"] = resultneeded.UFL;
                                            datastructure[result_string + "_LSL"] = resultneeded.LSL;
                                            datastructure[result_string + "_USL"] = resultneeded.USL;
                                            // Control limits exist only on database result rows.
                                            // For other result objects, the _LCL and _UCL keys are
                                            // not written and keep any earlier value.
                                            var casttoDB = resultneeded as MRES_MeasurementResults;
                                            if (casttoDB != null)
                                            {
                                                datastructure[result_string + "_LCL"] = casttoDB.MRES_LCL;
                                                datastructure[result_string + "_UCL"] = casttoDB.MRES_UCL;
                                            }
                                        }
                                    }
                                    if (datastructure.TryGetValue(resultpassfail_string, out _))
                                    {
                                        // Pass is the default. The check runs only when a result
                                        // and a cached method with SPC warnings exist, and a true
                                        // result from CheckIfValueIsFail means failure. Because
                                        // meas_failed is set here, Meas_GlobalFail reflects only
                                        // those result types whose PassFail key the caller
                                        // requested.
                                        datastructure[resultpassfail_string] = true;
                                        if (resultneeded != null && latestMethod != null)
                                        {
                                            var warnstat = latestMethod.SPCWarnings;
                                            if (warnstat != null)
                                            {
                                                bool check = warnstat.CheckIfValueIsFail(resultneeded.Result, resultneeded.Correlation, ttypval);
                                                datastructure[resultpassfail_string] = !check;
                                                if (check)
                                                {
                                                    meas_failed = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                datastructure["Meas_GlobalFail"] = meas_failed;

                                //sample numbers:
                                if (measurementcounterinsample <= 1)
                                {
                                    //we are the first in our sample so reset counter
                                    passcounter = 0;
                                    failcounter = 0;
                                }

                                if (meas_failed)
                                    failcounter++;
                                else
                                    passcounter++;

                                datastructure["Sample_Passed"] = passcounter;
                                datastructure["Sample_Failed"] = failcounter;
                                // The status starts as NoDecision. Each warning of type All or
                                // Correlation is compared: Correlation warnings use the fail count
                                // and All warnings use the pass count. A later matching warning
                                // overwrites an earlier one; Soft actions give ClientWarning and
                                // any other action gives ClientError.
                                datastructure["Sample_Status"] = MeasurementResultsStatus.NoDecision;
                                var warnings = latestMethod?.SPCWarnings?.Warnings;
                                if (warnings != null)
                                {
                                    foreach (var warning in warnings)
                                    {
                                        if (warning.StatisticsType == StatisticsType.All || warning.StatisticsType == StatisticsType.Correlation)
                                        {
                                            if (SpcAwareStatistics.CompareByUsingENComparer(warning.StatisticsType == StatisticsType.Correlation ? failcounter : passcounter, warning.Value, warning.ValueComparer))
                                            {
                                                datastructure["Sample_Status"] = (warning.Action == ENActions.Soft) ? MeasurementResultsStatus.ClientWarning : MeasurementResultsStatus.ClientError;
                                            }
                                        }
                                    }
                                }

                                // Every field definition is checked, and its three key names are
                                // built from the field name. A value is looked up only if at least
                                // one of those keys was requested and the sample has an item for
                                // that field. The item number is cast to int for the item lookup.
                                var field_definitions = _dataContext?.FIELD_Fields;
                                if (field_definitions != null)
                                {
                                    foreach (var field_def in field_definitions)
                                    {
                                        var fieldvalue_string = "Field_" + field_def.FIELD_Name;
                                        var fieldnr_string = "FieldItemNr_" + field_def.FIELD_Name;
                                        var fieldindex_string = "FieldOrderNr_" + field_def.FIELD_Name;
                                        bool fieldval_needed = datastructure.TryGetValue(fieldvalue_string, out _);
                                        bool fieldnr_needed = datastructure.TryGetValue(fieldnr_string, out _);
                                        bool fieldindex_needed = datastructure.TryGetValue(fieldindex_string, out _);
                                        if (fieldval_needed || fieldnr_needed || fieldindex_needed)
                                        {
                                            var sample_fielditem = GetSampleItemforSampleNrFieldNr(sampleNr, field_def.FIELD_FieldNr);
                                            if (sample_fielditem != null)
                                            {
                                                var current_fielditem = GetFieldItem(field_def.FIELD_FieldNr, (int)sample_fielditem.SITM_ItemNr);
                                                if (current_fielditem != null)
                                                {
                                                    if (fieldval_needed)
                                                        datastructure[fieldvalue_string] = current_fielditem.FITM_Value;
                                                    if (fieldnr_needed)
                                                        datastructure[fieldnr_string] = current_fielditem.FITM_ItemNr;
                                                    if (fieldindex_needed)
                                                        datastructure[fieldindex_string] = current_fielditem.FITM_IndexNr;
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

        /// <summary>
        /// For each sensor setting bound to this method, the stored assembly is decoded and its
        /// force range is compared with the method's maximum range. On a mismatch, the setting is
        /// re-pointed to the first valid method for that assembly, which may be null, and its
        /// calibration-change flag is cleared. Settings are left alone when the method has no
        /// maximum range or the assembly cannot be decoded.
        /// </summary>
        public void VerifySensorSettings(METH_Methods method)
        {
            //verify if the sensorsettings still conform with the methodsettings
            //when deviating, change to besturable sensorsetting
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                foreach (var sset in _dataContext.SSET_SensorSetting.Where(sset => sset.SSET_MethodNr == method.METH_MethodNr))
                {
                    var sensorforset = GetSensorAssemblyFromSensorSetting(sset);
                    if (sensorforset != null)
                    {
                        var sensorrange = sensorforset.GetForceRange();
                        if (method.METH_SensorMaxForceRange != null)
                        {
                            if ((double)method.METH_SensorMaxForceRange != sensorrange)
                            {
                                sset.SSET_MethodNr = null;
                                int? newsetting = GetFirstValidMethodforAssembly(sensorforset, calibration: false);
                                sset.SSET_MethodNr = newsetting;
                                sset.SSET_CalibrationChange = false;
                            }
                        }
                    }
                }
                // Changes are saved once after the loop. The save runs even when no setting
                // changed.
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Always returns a new row with CalibrationChange set to false. The row is filled, added
        /// to the context and saved only when the assembly is valid. For an invalid assembly, the
        /// returned row is neither attached nor saved and has no serial or sensor object.
        /// </summary>
        public SSET_SensorSetting AddSensorSetting(ISensorAssembly sensor_assembly, CalibrationMeasurements calibration_measurements)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                SSET_SensorSetting sensorsetting = new SSET_SensorSetting();
                sensorsetting.SSET_CalibrationChange = false;
                if (sensor_assembly.IsValid())
                {

                    ISensor sensor = sensor_assembly.Sensor;
                    if (sensor != null)
                    {
                        sensorsetting.SSET_SensorSerialNr = sensor.SerialNumber; // most important: so a new entry is made when another sensorserial is on that certainmethod and we can compare serialnumber
                    }


                    // The assembly is stored as XML bytes. GetSensorAssemblyFromSensorSetting
                    // reads these bytes back into a SensorAssembly.
                    sensorsetting.SSET_SensorObject = (Utils.StringToByteArray(XmlUtils.XmlWriteWithTypeInfo("SensorAssembly", sensor_assembly as IXmlSerializable)));

                    //put calibrationsettings in:
                    sensorsetting = SetCalibrationMeasurementsFromSensorSetting(sensorsetting, sensor_assembly, calibration_measurements);

                    // The lock is already held by this thread. Monitor locks are re-entrant, so
                    // this inner lock does not block.
                    lock (syncObject)
                    {
                        _dataContext.AddObject("SSET_SensorSetting", sensorsetting);
                        SavePendingChanges();
                    }
                }

                return sensorsetting;

            }

        }

        public SSET_SensorSetting GetSensorSettingFromSerialNumber(string serialnumber)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                // Returns null when no row matches. If several rows share the serial, the first
                // one the query returns is used, and no ordering is applied.
                return _dataContext.SSET_SensorSetting.Where(sset => sset.SSET_SensorSerialNr == serialnumber).FirstOrDefault();
            }
        }

        public List<SSET_SensorSetting> GetAllSensorSettings()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                // The result is materialized into a list, so callers can enumerate it after the
                // lock is released.
                return _dataContext.SSET_SensorSetting.Select(sset => sset).ToList();
            }
        }


        /// <summary>
        /// Returns null for a null or invalid assembly, or for an assembly without a sensor.
        /// Otherwise the setting is looked up by the sensor's serial number; that lookup takes the
        /// same re-entrant lock again.
        /// </summary>
        public SSET_SensorSetting GetSensorSetting(ISensorAssembly sensor_assembly)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                if (sensor_assembly != null && sensor_assembly.IsValid())
                {
                    var sensor = sensor_assembly.Sensor;
                    if (sensor != null)
                    {
                        SSET_SensorSetting sensorsetting = GetSensorSettingFromSerialNumber(sensor.SerialNumber);
                        return (sensorsetting);
                    }
                }

                return null;
            }
        }


        #endregion Public_Functions


        public IMethod GetCalibrationMethodFromSensorSerialNr(string serialnumber)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // The history row with the highest history number for this serial is treated as
                // the latest.
                var latestshis = _dataContext.SHIS_SensorSettingHistory
                    .Where(shis => shis.SHIS_SensorSerialNr == serialnumber)
                    .OrderByDescending(shis => shis.SHIS_SensorHistoryNr)
                    .FirstOrDefault();
                if (latestshis != null)
                {
                    var calibrmeasurements = GetCalibrationMeasurementsFromSensorHistory(latestshis);
                    // Returns null when that history row yields no calibration measurements, as
                    // well as when no history row exists.
                    return calibrmeasurements?.calibrationmethod;
                }
                return null;
            }
        }

        public ISPCSensorSetting GetSPCSensorSetting(ISensorAssembly sensorAssembly)
        {
            // The SSET row found for the assembly is returned directly through the SPC interface;
            // this is null in every case where GetSensorSetting returns null.
            return GetSensorSetting(sensorAssembly);
        }

        /// <summary>
        /// Decodes a stored position. The bytes are turned back into an XML string, the outer
        /// element is consumed, and the vector reads its content. Null bytes give a default vector.
        /// </summary>
        private static BasePELVILIAVector PositionFromSSETPosition(byte[] sset_position)
        {
            BasePELVILIAVector unload = new BasePELVILIAVector();
            if (sset_position != null)
            {
                using (StringReader sr = new StringReader(sset_position.ByteArrayToString()))
                using (XmlReader xmlReader = XmlReader.Create(sr))
                {
                    xmlReader.ReadStartElement();
                    unload.ReadXml(xmlReader);
                }
            }

            return unload;
        }


        public void GetPositionsFromSensorSetting(SSET_SensorSetting sensorSetting, out BasePELVILIAVector initialPos, out BasePELVILIAVector unloadPos)
        {

            // A null setting gives two default vectors, so callers always receive non-null out
            // values.
            if (sensorSetting == null)
            {
                initialPos = new BasePELVILIAVector();
                unloadPos = new BasePELVILIAVector();
                return;
            }

            // Each position column is decoded independently, so one missing column yields a
            // default vector without affecting the other.
            initialPos = PositionFromSSETPosition(sensorSetting.SSET_InitialPosition);
            unloadPos = PositionFromSSETPosition(sensorSetting.SSET_UnloadPosition);
        }

        public SSET_SensorSetting GetSensorSetting(int ssetnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            lock (syncObject)
            {
                // Returns null when no setting has this number.
                return _dataContext.SSET_SensorSetting.Where(sset => sset.SSET_SensorSettingNr == ssetnr).FirstOrDefault();
            }
        }



        /// <summary>
        /// Rebuilds an assembly from the setting's stored XML bytes. The result is always a new
        /// concrete SensorAssembly, and the setting must not be null. Unlike the other lookups
        /// here, this method does not take syncObject.
        /// </summary>
        public ISensorAssembly GetSensorAssemblyFromSensorSetting(SSET_SensorSetting sensor_setting)
        {
            var str = (sensor_setting.SSET_SensorObject.ByteArrayToString());

            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            using (StringReader stringReader = new StringReader(str))
            using (XmlReader xmlReader = XmlReader.Create(stringReader))
            {
                var sensorassembly = new SensorAssembly();
                sensorassembly.ReadXml(xmlReader);

                return sensorassembly;
            }
        }

    }
}
