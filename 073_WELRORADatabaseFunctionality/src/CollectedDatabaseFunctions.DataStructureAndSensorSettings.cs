/*
 * Fills an export dictionary for one measurement of one sample, and stores and reads back sensor
 * settings, all through the shared data context under the syncObject lock.
 * FillDataStructureDefinition loads the sample, the measurement and its related rows, then writes
 * fixed sample and measurement keys. Result and field keys are written only when the caller has
 * already put them in the dictionary. Method settings and pass/fail counters persist in fields
 * between calls, so a sample's measurements are expected one after another, starting with counter
 * 1. The sensor setting methods store an assembly as XML bytes, look settings up by serial number,
 * and rebuild positions and assemblies from those bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Core.Objects;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UtilsSQLServer;
using UtilsSQLServer.ColumnDependentRawExecution;
using WELRORA.Autograding;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SPCDatabase;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes into the caller's dictionary and returns nothing. It changes nothing when the
        /// dictionary is null, the sample or measurement is not found, or the measurement has no
        /// SPC results. Keys beginning with Result_, Result_PassFail, Result_Correlation, Field_,
        /// FieldItemNr_ and FieldOrderNr_ are updated only if already present, so the caller seeds
        /// the keys it wants filled. The caller's isLast value is copied to Meas_Last unchanged.
        /// </summary>
        public void FillDataStructureDefinition(Dictionary<string, object> datastructure, int sampleNr, int measNr, bool isLast = false)
        {
            // Logs the calling function's name only when info tracing is enabled for database
            // activity.
            if (tsDatabaseActivity.TraceInfo)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            if (datastructure == null)
            {
                return;
            }
            // The lock covers the lookups and the cached method, test-parameter and counter
            // fields, so two exports cannot interleave their counter updates.
            lock (syncObject)
            {
                // A sample number with no row ends the call with the dictionary untouched.
                SAMP_Samples sampleWhereSampleNr = TryGetSampleFromNr(sampleNr);
                if (sampleWhereSampleNr != null)
                {
                    MEAS_Measurements measurementWhereSamplenrAndMeasnr = GetMeasurement(sampleNr, measNr);
                    if (measurementWhereSamplenrAndMeasnr != null)
                    {
                        IList<ISPCMeasurementResult> measurementresults = measurementWhereSamplenrAndMeasnr.SPCMeasurementResults;
                        // A measurement without SPC results writes nothing at all, not even the
                        // sample keys, because every assignment lies inside this branch.
                        if (measurementresults != null && measurementresults.Count() > 0)
                        {
                            // A List copy is needed because the result loop below uses List.Find
                            // to pick each result type.
                            List<ISPCMeasurementResult> measurementresults_list = measurementresults.ToList();
                            if (measurementresults_list != null)
                            {
                                datastructure["Sample_Nr"] = sampleNr;
                                // Date and time are stored in separate columns and are merged into
                                // one DateTimeOffset only when both are present; otherwise the key
                                // keeps any value it already had in the dictionary.
                                if (sampleWhereSampleNr.SAMP_StartDate.HasValue && sampleWhereSampleNr.SAMP_StartTime.HasValue)
                                {
                                    DateTimeOffset sample_start;
                                    DateTimeConversions.DatabaseDateAndTime2DateTime(out sample_start, sampleWhereSampleNr.SAMP_StartDate.Value, sampleWhereSampleNr.SAMP_StartTime.Value);
                                    datastructure["Sample_StartDateTime"] = sample_start;
                                }
                                if (sampleWhereSampleNr.SAMP_EndDate.HasValue && sampleWhereSampleNr.SAMP_EndTime.HasValue)
                                {
                                    DateTimeOffset sample_end;
                                    DateTimeConversions.DatabaseDateAndTime2DateTime(out sample_end, sampleWhereSampleNr.SAMP_EndDate.Value, sampleWhereSampleNr.SAMP_EndTime.Value);
                                    datastructure["Sample_EndDateTime"] = sample_end;
                                }
                                // This is the user recorded with the sample; the measurement's own
                                // user is looked up separately further down and written under the
                                // Meas_ keys.
                                UHIS_UserHistory userHistory = sampleWhereSampleNr.UHIS_UserHistory;
                                if (userHistory != null)
                                {
                                    datastructure["Sample_UserNr"] = userHistory.UHIS_UserNr;
                                    datastructure["Sample_UserName"] = userHistory.UHIS_UserName;
                                    datastructure["Sample_UserGroup"] = userHistory.UHIS_UserGroupName;
                                }
                                // Form keys need both a form number on the sample and a loaded
                                // form row.
                                if (sampleWhereSampleNr.SAMP_FormNr.HasValue)
                                {
                                    FORM_Forms form = sampleWhereSampleNr.FORM_Forms;
                                    if (form != null)
                                    {
                                        datastructure["Sample_FormNr"] = form.FORM_FormNr;
                                        datastructure["Sample_FormName"] = form.FORM_Name;
                                    }
                                }
                                datastructure["Sample_Remark"] = sampleWhereSampleNr.SAMP_Remark;
                                datastructure["Sample_Comparison"] = sampleWhereSampleNr.SAMP_ComparisonValue;
                                datastructure["Sample_AutoPrint"] = sampleWhereSampleNr.SAMP_AutoPrint;
                                datastructure["Meas_SeqNr"] = measNr;
                                // Meas_ImagePath is the picture directory joined with the file
                                // search pattern, not the path of one file. The actual files are
                                // found with the same pattern built from the method's parameters.
                                string imagepath2 = Path.Combine(_machineParameters.PictureDir, BaseMeasurement.MeasurementPicturesPattern(measurementWhereSamplenrAndMeasnr.SampleNr, measurementWhereSamplenrAndMeasnr.MeasurementNr));
                                // Directory.GetFiles throws if the picture directory does not
                                // exist, and the order of the files it returns is not guaranteed.
                                string[] pictures = Directory.GetFiles(_machineParameters.PictureDir, BaseMeasurement.MeasurementPicturesPattern(sampleNr, measNr));
                                datastructure["Meas_ImagePath"] = imagepath2;
                                // At most two pictures are exported. Zero matches leave both image
                                // keys unset, and one match sets only Meas_FirstImage.
                                if (pictures != null && pictures.Length >= 1)
                                {
                                    datastructure["Meas_FirstImage"] = pictures[0];
                                    if (pictures.Length >= 2)
                                    {
                                        datastructure["Meas_SecondImage"] = pictures[1];
                                    }
                                }
                                // This position of the measurement within its sample also decides,
                                // further down, when the pass and fail counters start again from
                                // zero.
                                int measurementcounterinsample = GetMeasurementCounterInSample(sampleNr, measNr);
                                datastructure["Meas_Counter"] = measurementcounterinsample;
                                if (measurementWhereSamplenrAndMeasnr.MEAS_StartDate.HasValue && measurementWhereSamplenrAndMeasnr.MEAS_StartTime.HasValue)
                                {
                                    DateTimeOffset meas_start;
                                    DateTimeConversions.DatabaseDateAndTime2DateTime(out meas_start, measurementWhereSamplenrAndMeasnr.MEAS_StartDate.Value, measurementWhereSamplenrAndMeasnr.MEAS_StartTime.Value);
                                    datastructure["Meas_StartDateTime"] = meas_start;
                                }
                                if (measurementWhereSamplenrAndMeasnr.MEAS_EndDate.HasValue && measurementWhereSamplenrAndMeasnr.MEAS_EndTime.HasValue)
                                {
                                    DateTimeOffset meas_end;
                                    DateTimeConversions.DatabaseDateAndTime2DateTime(out meas_end, measurementWhereSamplenrAndMeasnr.MEAS_EndDate.Value, measurementWhereSamplenrAndMeasnr.MEAS_EndTime.Value);
                                    datastructure["Meas_EndDateTime"] = meas_end;
                                }
                                datastructure["Meas_TestTime"] = measurementWhereSamplenrAndMeasnr.MEAS_TestTime;
                                datastructure["Meas_MethodHistoryNr"] = measurementWhereSamplenrAndMeasnr.MEAS_MethodHistoryNr;
                                // The method settings are cached in fields and only loaded again
                                // when the method history number changes between calls. Exporting
                                // the measurements of a sample one after another therefore loads
                                // the method only once. If the number is unchanged, the values
                                // from the earlier call are used again; a null number or a missing
                                // history leaves no method cached.
                                if (!latestmethodHystoryNr.HasValue || latestmethodHystoryNr != measurementWhereSamplenrAndMeasnr.MEAS_MethodHistoryNr)
                                {
                                    // The number is stored before the history row is checked. A
                                    // measurement whose history row is missing therefore caches no
                                    // method, and later calls with the same number do not try
                                    // again.
                                    latestmethodHystoryNr = measurementWhereSamplenrAndMeasnr.MEAS_MethodHistoryNr;
                                    MHIS_MethodHistory mhis = measurementWhereSamplenrAndMeasnr.MHIS_MethodHistory;
                                    // Cleared first so that a missing history row leaves no method
                                    // from an earlier measurement behind.
                                    latestMethod = null;
                                    if (mhis != null)
                                    {
                                        // The current method row with the history's method number
                                        // is preferred. Only when none is found are the settings
                                        // built from the history row itself.
                                        METH_Methods meth = TryGetMethodByNumber(mhis.MethodNr, true);
                                        latestMethod = ((meth != null) ? GetMethodSetting(meth) : GetMethodSetting(mhis));
                                        latestMethodNr = mhis.MethodNr;
                                        latestmethodname = mhis.MethodName;
                                        latestmethodtype = mhis.MethodType;
                                        latestmethodOrderNr = mhis.MethodOrderNr;
                                    }
                                }
                                // The method number, order number, name and type keys are written
                                // only when the measurement has a method history number.
                                if (latestmethodHystoryNr.HasValue)
                                {
                                    datastructure["Meas_MethodNr"] = latestMethodNr;
                                    datastructure["Meas_MethodOrderNr"] = latestmethodOrderNr;
                                    datastructure["Meas_MethodName"] = latestmethodname;
                                    datastructure["Meas_MethodType"] = latestmethodtype;
                                }
                                // The test speed, distance and force fields take the values of
                                // the method when it can be exported, and the default values
                                // otherwise; the shear height is null for methods without shear.
                                if (latestMethod is IMethodExport methodToExportFrom)
                                {
                                    // The test-parameter values are kept in fields, not locals, so
                                    // they stay set until the next call overwrites them.
                                    testspeed = methodToExportFrom.TestSpeed;
                                    testdistance = methodToExportFrom.TestDistance;
                                    touchdownforce = methodToExportFrom.TouchdownForce;
                                    touchdownspeed = methodToExportFrom.TouchdownSpeed;
                                    touchdowndist = methodToExportFrom.TouchdownDistance;
                                    fallbackforce = methodToExportFrom.FallbackForce;
                                    cleansurfacespeed = methodToExportFrom.CleanSurfaceSpeed;
                                    cleansurfacedist = methodToExportFrom.CleanSurfaceDistance;
                                    // Only methods that also implement IMethodExportShear give a
                                    // shear height; for every other exportable method the value is
                                    // null.
                                    shearheight = (methodToExportFrom as IMethodExportShear)?.ShearHeightDistance;
                                }
                                else
                                {
                                    // Speed and distance fall back to 0, while the remaining
                                    // values fall back to null.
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
                                // The pressure key is written only for methods with surface
                                // parameters. It holds null unless MeasurePressure is set, and
                                // line breaks are removed so that the text fits in one field.
                                if (latestMethod is IMethodWithSurfaceParameters methodwithsurfaceparameters)
                                {
                                    datastructure["Meas_MethodPressureParameters"] = (methodwithsurfaceparameters.MeasurePressure ? methodwithsurfaceparameters.SurfaceParameters?.ToString()?.Replace(Environment.NewLine, string.Empty) : null);
                                }
                                // Same pattern as the pressure key: the key exists only for
                                // methods with slope parameters, and its value is null unless
                                // MeasureSlope is set.
                                if (latestMethod is IMethodWithSlopeParameters methodwithslopeparameters)
                                {
                                    datastructure["Meas_MethodSlopeParameters"] = (methodwithslopeparameters.MeasureSlope ? methodwithslopeparameters.SlopeParameters.ToString() : null);
                                }
                                // The direct cast requires latestMethod to be null or to implement
                                // IMethodRequiringBondTester. A null method or null graph settings
                                // gives a null value.
                                datastructure["Meas_MethodGraphSettings"] = ((IMethodRequiringBondTester)latestMethod)?.MeasurementGraphSettings?.ToString();
                                if (measurementWhereSamplenrAndMeasnr.MEAS_UserHistoryNr.HasValue)
                                {
                                    // The measurement's user is looked up by its own history
                                    // number, which may differ from the user stored on the sample.
                                    UHIS_UserHistory userHistory2 = TryGetUserHistoryFromNr(measurementWhereSamplenrAndMeasnr.MEAS_UserHistoryNr.Value);
                                    if (userHistory2 != null)
                                    {
                                        datastructure["Meas_UserNr"] = userHistory2.UHIS_UserNr;
                                        datastructure["Meas_UserName"] = userHistory2.UHIS_UserName;
                                        datastructure["Meas_UserGroup"] = userHistory2.UHIS_UserGroupName;
                                    }
                                }
                                // The tool counter is exported as the current number of tests.
                                // Meas_AllowedNrTests below comes from the machine parameters, so
                                // the two values can be compared.
                                datastructure["Meas_CurrentNrTests"] = measurementWhereSamplenrAndMeasnr.MEAS_ToolCounter;
                                if (measurementWhereSamplenrAndMeasnr.MEAS_SensorHistoryNr.HasValue)
                                {
                                    SHIS_SensorSettingHistory sensorSetting = measurementWhereSamplenrAndMeasnr.SHIS_SensorSettingHistory;
                                    if (sensorSetting != null)
                                    {
                                        // The serial is exported exactly as stored. Spaces are
                                        // removed only for the sensor-info lookup and the
                                        // comparison below; for example, "AB 12" is exported as is
                                        // and looked up as "AB12".
                                        string serialnumber = sensorSetting.SensorSerialNr;
                                        datastructure["Meas_SensorSerial"] = serialnumber;
                                        if (serialnumber != null)
                                        {
                                            serialnumber = serialnumber.Replace(" ", string.Empty);
                                            ISensorSpecificInfo sensorSpecificInfo = _machineParameters.GetSensorSpecificInfo(serialnumber);
                                            if (sensorSpecificInfo != null)
                                            {
                                                datastructure["Meas_AllowedNrTests"] = sensorSpecificInfo.AllowedNrOfTests;
                                            }
                                        }
                                        ISensorAssembly sensor2 = GetSensorAssemblyFromHistory(measurementWhereSamplenrAndMeasnr.MEAS_SensorHistoryNr.Value);
                                        // The assembly from the history is used only when its
                                        // sensor's serial equals the space-free serial. Otherwise
                                        // the name, type and range keys stay unset.
                                        if (sensor2 != null && sensor2.Sensor != null && sensor2.Sensor.SerialNumber == serialnumber)
                                        {
                                            datastructure["Meas_SensorName"] = sensor2.Name;
                                            // The sensor type is written only for a valid
                                            // assembly, while the name and force range are written
                                            // for any assembly that matches.
                                            if (sensor2.IsValid())
                                            {
                                                datastructure["Meas_SensorType"] = sensor2.GetSensorType().Name;
                                            }
                                            datastructure["Meas_SensorRange"] = sensor2.GetForceRange();
                                        }
                                    }
                                }
                                if (measurementWhereSamplenrAndMeasnr.MEAS_TesterHistoryNr.HasValue)
                                {
                                    // The tester is rebuilt from its history entry. The tester's
                                    // current settings, found by its serial number, supply the
                                    // description, location and code.
                                    ITester tester = GetTesterFromHistory(measurementWhereSamplenrAndMeasnr.MEAS_TesterHistoryNr.Value);
                                    if (tester != null)
                                    {
                                        datastructure["Meas_TesterName"] = tester.Name;
                                        datastructure["Meas_TesterSerialNr"] = tester.SerialNumber;
                                        TSET_TesterSetting testerSetting = TryGetTesterSettingFromSerialNr(tester.SerialNumber);
                                        if (testerSetting != null)
                                        {
                                            datastructure["Meas_TesterDescription"] = testerSetting.TSET_TesterDescription;
                                            datastructure["Meas_TesterLocation"] = testerSetting.TSET_TesterLocation;
                                            datastructure["Meas_TesterCode"] = testerSetting.TSET_TesterCode;
                                        }
                                    }
                                }
                                datastructure["Meas_Remark"] = measurementWhereSamplenrAndMeasnr.MEAS_Remark;
                                // The stored automation designation holds both parts, and the
                                // parser splits it into a module and a designation.
                                var (module, designation) = ModuleAndDesignationParser.GetModuleAndDesignationFromStoredDesignation(measurementWhereSamplenrAndMeasnr.MEAS_AutomationDesignation);
                                datastructure["Meas_Designation"] = designation;
                                datastructure["Meas_Module"] = module;
                                datastructure["Meas_MatrixLocation"] = measurementWhereSamplenrAndMeasnr.MEAS_MatrixLocationsIdentifier;
                                datastructure["Meas_Disabled"] = measurementWhereSamplenrAndMeasnr.MEAS_Disabled;
                                if (measurementWhereSamplenrAndMeasnr.MEAS_AutomationNr.HasValue)
                                {
                                    MACR_Automations macr = TryGetAutomation(measurementWhereSamplenrAndMeasnr.MEAS_AutomationNr.Value);
                                    if (macr != null)
                                    {
                                        datastructure["Meas_AutomationNr"] = macr.MACR_AutomationNr;
                                        datastructure["Meas_AutomationName"] = macr.MACR_AutomationName;
                                        datastructure["Meas_AutomationRemark"] = macr.MACR_Automationremark;
                                    }
                                }
                                // The measurement counts as failed overall if its result code
                                // action is Failed or if any exported result fails its SPC warning
                                // check in the loop below.
                                bool globalfail = false;
                                if (measurementWhereSamplenrAndMeasnr.MEAS_ResultcodeIndex.HasValue)
                                {
                                    RCOD_Resultcodes rcod = GetResultcodeByIndex(measurementWhereSamplenrAndMeasnr.MEAS_ResultcodeIndex.Value);
                                    if (rcod != null)
                                    {
                                        datastructure["Meas_ResultcodeNr"] = rcod.RCOD_ResultcodeNr;
                                        datastructure["Meas_ResultcodeGroupNr"] = rcod.RCOD_ResultcodeGroupNr;
                                        datastructure["Meas_ResultcodeIndexNr"] = rcod.RCOD_ResultcodeIndex;
                                        datastructure["Meas_ResultcodeName"] = rcod.RCOD_ResultcodeDescription;
                                        RCGR_ResultcodeGroups rcgr = GetResultcodeGroup(rcod.RCOD_ResultcodeGroupNr);
                                        if (rcgr != null)
                                        {
                                            datastructure["Meas_ResultcodeGroupName"] = rcgr.RCGR_ResultcodeGroupDescription;
                                        }
                                        // The stored action number is cast directly to the enum
                                        // and exported as that enum value.
                                        ENResultCodeActions resultcodeactions = (ENResultCodeActions)rcod.RCOD_ResultcodeAction;
                                        datastructure["Meas_ResultcodeAction"] = resultcodeactions;
                                        if (resultcodeactions == ENResultCodeActions.Failed)
                                        {
                                            globalfail = true;
                                        }
                                        datastructure["Meas_ResultcodePercentage"] = measurementWhereSamplenrAndMeasnr.MEAS_Percentage;
                                    }
                                }
                                // All eight position values come from one helper call and are
                                // written unchanged, including the ReI positions.
                                TryGetMeasurementPosition(measurementWhereSamplenrAndMeasnr, out var xpos2, out var ypos2, out var zpos2, out var ppos2, out var reix, out var reiy, out var reiz, out var reip);
                                datastructure["Meas_XPos"] = xpos2;
                                datastructure["Meas_YPos"] = ypos2;
                                datastructure["Meas_ZPos"] = zpos2;
                                datastructure["Meas_PPos"] = ppos2;
                                datastructure["Meas_ReIXPos"] = reix;
                                datastructure["Meas_ReIYPos"] = reiy;
                                datastructure["Meas_ReIZPos"] = reiz;
                                datastructure["Meas_ReIPPos"] = reip;
                                datastructure["Meas_Last"] = isLast;
                                {
                                    // Every value of TestResultType is visited. A result is
                                    // matched when its ResultNr equals the enum value cast to
                                    // byte; for example, an enum value of 3 picks the result with
                                    // ResultNr 3.
                                    TestResultType[] resultTypes = (TestResultType[])Enum.GetValues(typeof(TestResultType));
                                    foreach (TestResultType ttypval in resultTypes)
                                    {
                                        string correlationkey = "Result_Correlation" + ttypval;
                                        string resultkey = "Result_" + ttypval;
                                        string passfailkey = "Result_PassFail" + ttypval;
                                        ISPCMeasurementResult findtypeparam = measurementresults_list.Find((ISPCMeasurementResult r) => r.ResultNr == (byte)ttypval);
                                        // A seeded correlation key gets the result's correlation,
                                        // or 1.0 when the measurement has no result of this type.
                                        if (datastructure.TryGetValue(correlationkey, out var correlationvar))
                                        {
                                            if (findtypeparam == null)
                                            {
                                                datastructure[correlationkey] = 1.0;
                                            }
                                            else
                                            {
                                                datastructure[correlationkey] = findtypeparam.Correlation;
                                            }
                                        }
                                        // When the result key is seeded, the seven limit keys are
                                        // written as well, even if the caller did not seed them. A
                                        // missing result sets all of them to null.
                                        if (datastructure.TryGetValue(resultkey, out var valUHvar))
                                        {
                                            if (findtypeparam == null)
                                            {
                                                datastructure[resultkey] = null;
                                                datastructure[resultkey + "_LFL"] = null;
                                                datastructure[resultkey + "_UFL"] = null;
                                                datastructure[resultkey + "_LSL"] = null;
                                                datastructure[resultkey + "_USL"] = null;
                                                datastructure[resultkey + "_LCL"] = null;
                                                datastructure[resultkey + "_UCL"] = null;
                                            }
                                            else
                                            {
                                                // The correlated result is exported here, while the
                                                // pass/fail check below uses the raw result together
                                                // with its correlation.
                                                datastructure[resultkey] = findtypeparam.CorrelatedResult;
                                                datastructure[resultkey + "_LFL"] = findtypeparam.LFL;
                                                datastructure[resultkey + "_UFL"] = findtypeparam.UFL;
                                                datastructure[resultkey + "_LSL"] = findtypeparam.LSL;
                                                datastructure[resultkey + "_USL"] = findtypeparam.USL;
                                                // Control limits exist only on
                                                // MRES_MeasurementResults rows. For other result
                                                // implementations the _LCL and _UCL keys keep
                                                // whatever values they already had.
                                                if (findtypeparam is MRES_MeasurementResults mres)
                                                {
                                                    datastructure[resultkey + "_LCL"] = mres.MRES_LCL;
                                                    datastructure[resultkey + "_UCL"] = mres.MRES_UCL;
                                                }
                                            }
                                        }
                                        // An unseeded pass/fail key skips only the SPC check for
                                        // this result type; the correlation and result keys above
                                        // have already been handled.
                                        if (!datastructure.TryGetValue(passfailkey, out var statusvar2))
                                        {
                                            continue;
                                        }
                                        // Defaults to pass. The value changes only when there is a
                                        // result of this type and a cached method with SPC
                                        // warnings.
                                        datastructure[passfailkey] = true;
                                        if (findtypeparam != null && latestMethod != null)
                                        {
                                            SPCWarnings warnings = ((IBasicMethod)latestMethod).SPCWarnings;
                                            if (warnings != null)
                                            {
                                                // A failing value clears the pass flag and also
                                                // marks the whole measurement as failed.
                                                bool failresult = warnings.CheckIfValueIsFail(findtypeparam.Result, findtypeparam.Correlation, ttypval, StatisticsType.Value);
                                                datastructure[passfailkey] = !failresult;
                                                if (failresult)
                                                {
                                                    globalfail = true;
                                                }
                                            }
                                        }
                                    }
                                    datastructure["Meas_GlobalFail"] = globalfail;
                                    // The counters are fields that persist across calls, and they
                                    // restart at the first measurement of a sample. For example,
                                    // three measurements where only the second fails give passed 1
                                    // and failed 0, then 1 and 1, then 2 and 1. Exporting the same
                                    // measurement twice counts it twice.
                                    if (measurementcounterinsample <= 1)
                                    {
                                        passcounter = 0;
                                        failcounter = 0;
                                    }
                                    if (globalfail)
                                    {
                                        failcounter++;
                                    }
                                    else
                                    {
                                        passcounter++;
                                    }
                                    // These are running totals up to and including this
                                    // measurement, not the totals for the whole sample.
                                    datastructure["Sample_Passed"] = passcounter;
                                    datastructure["Sample_Failed"] = failcounter;
                                    // The status starts as Busy. Each Pass or Fails warning whose
                                    // comparison holds overwrites it, so the last matching warning
                                    // in the list decides the result.
                                    datastructure["Sample_Status"] = MeasurementResultsStatus.Busy;
                                    // The null-conditional accesses mean that with no cached
                                    // method there are no warnings and the status stays Busy.
                                    List<SPCWarning> warnings2 = ((IBasicMethod)latestMethod)?.SPCWarnings?.Warnings;
                                    if (warnings2 != null)
                                    {
                                        foreach (SPCWarning warning in warnings2)
                                        {
                                            if (warning.StatisticsType == StatisticsType.Fails || warning.StatisticsType == StatisticsType.Pass)
                                            {
                                                bool isfailcounter = warning.StatisticsType == StatisticsType.Fails;
                                                // A Fails warning compares the failure count and a
                                                // Pass warning compares the pass count, both
                                                // converted to double. For example, 2 failures are
                                                // checked against warning.Value using its comparer.
                                                double counterval = (isfailcounter ? ((double)failcounter) : ((double)passcounter));
                                                if (SpcAwareStatistics.CompareByUsingENComparer(counterval, warning.Value, warning.ValueComparer))
                                                {
                                                    // ConsiderWarning leads to Warning, and any other
                                                    // action on a matching warning leads to Fail.
                                                    datastructure["Sample_Status"] = ((warning.Action == ENActions.ConsiderWarning) ? MeasurementResultsStatus.Warning : MeasurementResultsStatus.Fail);
                                                }
                                            }
                                        }
                                    }
                                    // Every field definition in the context is enumerated, but
                                    // database lookups run only for fields that have at least one
                                    // of their three keys seeded.
                                    ObjectSet<FIELD_Fields> fields = _dataContext?.FIELD_Fields;
                                    if (fields != null)
                                    {
                                        foreach (FIELD_Fields field in fields)
                                        {
                                            string fieldkey = "Field_" + field.FIELD_Name;
                                            string fielditemkey = "FieldItemNr_" + field.FIELD_Name;
                                            string fieldorderkey = "FieldOrderNr_" + field.FIELD_Name;
                                            bool tryGetvar = datastructure.TryGetValue(fieldkey, out var fieldupvar2);
                                            bool tryGetvar2 = datastructure.TryGetValue(fielditemkey, out var fieldupvar2items);
                                            bool tryGetvar3 = datastructure.TryGetValue(fieldorderkey, out var fieldupvar2orders);
                                            if (!tryGetvar && !tryGetvar2 && !tryGetvar3)
                                            {
                                                continue;
                                            }
                                            // The sample's chosen item for this field is looked up
                                            // first, and that item number is then resolved to the
                                            // field item. If either is missing, the seeded keys
                                            // keep their values.
                                            SITM_SampleFieldItems sitem = GetSampleItemforSampleNrFieldNr(sampleNr, field.FIELD_FieldNr);
                                            if (sitem != null)
                                            {
                                                FITM_FieldItems fitem = GetFieldItem(field.FIELD_FieldNr, sitem.SITM_ItemNr);
                                                if (fitem != null)
                                                {
                                                    if (tryGetvar)
                                                    {
                                                        datastructure[fieldkey] = fitem.FITM_Value;
                                                    }
                                                    if (tryGetvar2)
                                                    {
                                                        datastructure[fielditemkey] = fitem.FITM_ItemNr;
                                                    }
                                                    if (tryGetvar3)
                                                    {
                                                        datastructure[fieldorderkey] = fitem.FITM_IndexNr;
                                                    }
                                                }
                                            }
                                        }
                                        // This return ends the call after the field loop. Without
                                        // a data context, control instead falls through to the
                                        // final return with the other keys already written.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when an earlier lookup found nothing, leaving the dictionary untouched,
                // or when no data context was available for the fields.
                return;
            }
        }

        /// <summary>
        /// Builds a new sensor setting row with CalibrationChange set to false. The row is saved
        /// only for a valid assembly; otherwise the unsaved row is returned without a serial number
        /// or sensor object.
        /// </summary>
        public SSET_SensorSetting AddSensorSetting(ISensorAssembly sensor_assembly, CalibrationMeasurements calibration_measurements)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                SSET_SensorSetting sensorSetting = new SSET_SensorSetting
                {
                    SSET_CalibrationChange = false
                };
                if (sensor_assembly.IsValid())
                {
                    ISensor sensor = sensor_assembly.Sensor;
                    if (sensor != null)
                    {
                        sensorSetting.SSET_SensorSerialNr = sensor.SerialNumber;
                    }
                    // The assembly is written as XML with type information under the element name
                    // SensorAssembly, and the text is stored as bytes.
                    // GetSensorAssemblyFromSensorSetting reads this format back.
                    sensorSetting.SSET_SensorObject = Utils.StringToByteArray(XmlUtils.XmlWriteWithTypeInfo("SensorAssembly", sensor_assembly as IXmlSerializable));
                    // The helper copies the calibration measurements into the setting and returns
                    // the instance that is then stored.
                    sensorSetting = SetCalibrationMeasurementsFromSensorSetting(sensorSetting, sensor_assembly, calibration_measurements);
                    // The lock is already held here, and Monitor locks are reentrant, so entering
                    // it again on the same thread does not block.
                    lock (syncObject)
                    {
                        // The row is added and the pending changes are saved at once, so the
                        // returned setting is already in the database.
                        _dataContext.AddObject("SSET_SensorSetting", sensorSetting);
                        SavePendingChanges();
                    }
                }
                return sensorSetting;
            }
        }

        /// <summary>
        /// Finds a setting by exact serial number and returns the first row the query yields, or
        /// null when none matches. Spaces and case are not normalised here.
        /// </summary>
        public SSET_SensorSetting GetSensorSettingFromSerialNumber(string serialnumber)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                return _dataContext.SSET_SensorSetting.Where((SSET_SensorSetting sset) => sset.SSET_SensorSerialNr == serialnumber).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns null unless the assembly is non-null, valid and has a sensor. The called method
        /// takes the same lock again on this thread.
        /// </summary>
        public SSET_SensorSetting GetSensorSetting(ISensorAssembly sensor_assembly)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                if (sensor_assembly != null && sensor_assembly.IsValid() && sensor_assembly.Sensor != null)
                {
                    string sensorserialnumber = sensor_assembly.Sensor.SerialNumber;
                    return GetSensorSettingFromSerialNumber(sensorserialnumber);
                }
                return null;
            }
        }

        public IMethod GetCalibrationMethodFromSensorSerialNr(string serialnumber)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            lock (syncObject)
            {
                // The newest history row for the serial is the one with the highest history
                // number. Its calibration data supplies the method, and the result is null when
                // there is no history row or no calibration data.
                SHIS_SensorSettingHistory sensorsettinghistory = _dataContext.SHIS_SensorSettingHistory.Where((SHIS_SensorSettingHistory shis) => shis.SHIS_SensorSerialNr == serialnumber).OrderByDescending((SHIS_SensorSettingHistory shis) => shis.SHIS_SensorHistoryNr).FirstOrDefault();
                if (sensorsettinghistory != null)
                {
                    CalibrationMeasurements calibrationdata = GetCalibrationMeasurementsFromSensorHistory(sensorsettinghistory);
                    return calibrationdata?.calibrationmethod;
                }
                return null;
            }
        }

        /// <summary>
        /// Serves the SPC interface by returning the same row as GetSensorSetting, so its null
        /// cases apply here too.
        /// </summary>
        public ISPCSensorSetting GetSPCSensorSetting(ISensorAssembly sensorAssembly)
        {
            return GetSensorSetting(sensorAssembly);
        }

        /// <summary>
        /// Turns stored position bytes back into a vector. The bytes are converted to a string, the
        /// wrapping start element is skipped, and the content is read through the BaseXYVector
        /// view. Null bytes give a new default vector.
        /// </summary>
        private static BasePELVILIAVector PositionFromSSETPosition(byte[] sset_position)
        {
            BasePELVILIAVector ret = new BasePELVILIAVector();
            if (sset_position != null)
            {
                using (StringReader sr = new StringReader(Utils.ByteArrayToString(sset_position)))
                {
                    using (XmlReader r = XmlReader.Create(sr))
                    {
                        r.ReadStartElement();
                        ((BaseXYVector)ret).ReadXml(r);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A null setting gives two new default vectors, so callers always receive non-null out
        /// values.
        /// </summary>
        public void GetPositionsFromSensorSetting(SSET_SensorSetting sensorSetting, out BasePELVILIAVector initialPos, out BasePELVILIAVector unloadPos)
        {
            if (sensorSetting == null)
            {
                initialPos = new BasePELVILIAVector();
                unloadPos = new BasePELVILIAVector();
                return;
            }
            // Initial and unload positions are stored in separate byte columns and are decoded
            // independently with the same helper.
            initialPos = PositionFromSSETPosition(sensorSetting.SSET_InitialPosition);
            unloadPos = PositionFromSSETPosition(sensorSetting.SSET_UnloadPosition);
        }

        /// <summary>
        /// Reverses the XML stored by AddSensorSetting, always into a new concrete SensorAssembly.
        /// The setting must be non-null, because its bytes are converted before the trace check
        /// runs.
        /// </summary>
        public ISensorAssembly GetSensorAssemblyFromSensorSetting(SSET_SensorSetting sensor_setting)
        {
            string objectstring = Utils.ByteArrayToString(sensor_setting.SSET_SensorObject);
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                LogSend(Utils45.GetNameOfCallingFunction());
            }
            using (StringReader sr = new StringReader(objectstring))
            {
                using (XmlReader reader = XmlReader.Create(sr))
                {
                    SensorAssembly sensorassembly = new SensorAssembly();
                    sensorassembly.ReadXml(reader);
                    return sensorassembly;
                }
            }
        }
    }
}
