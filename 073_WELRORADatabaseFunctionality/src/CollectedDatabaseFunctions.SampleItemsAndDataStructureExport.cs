using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
#if !SPC7
using System.Windows.Media.Media3D;
#endif
using WELRORA.Autograding;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DatabaseFunctionality
{
    #region Sample/Measurement-Handling -functions
    public partial class CollectedDatabaseFunctions
    {
        public void TryGetDatesandTimesfromSampleNr(int sample_nr, out int? strdate, out int? strtime, out int? enddate, out int? endtime)
        {
            if (tsDatabaseActivity.TraceInfo)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                strdate = null;
                strtime = null;
                enddate = null;
                endtime = null;
                try
                {
                    var resquerystart = from samp in _dataContext.SAMP_Samples where samp.SAMP_SampNr == sample_nr select samp.SAMP_StartDate;
                    strdate = resquerystart.FirstOrDefault();
                    var resqueryend = from samp in _dataContext.SAMP_Samples where samp.SAMP_SampNr == sample_nr select samp.SAMP_EndDate;
                    enddate = resqueryend.FirstOrDefault();
                    var resquerystarttime = from samp in _dataContext.SAMP_Samples where samp.SAMP_SampNr == sample_nr select samp.SAMP_StartTime;
                    strtime = resquerystarttime.FirstOrDefault();
                    var resqueryendtime = from samp in _dataContext.SAMP_Samples where samp.SAMP_SampNr == sample_nr select samp.SAMP_EndTime;
                    endtime = resqueryendtime.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }

            }
        }

        public SITM_SampleFieldItems GetSampleItemforSampleNrFieldNr(int samplenr, int fieldnr)
        {
            if (tsDatabaseActivity.TraceInfo)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                return _dataContext.SITM_SampleFieldItems.Where(sitm => sitm.SITM_SampleNr == samplenr && sitm.SITM_FieldNr == fieldnr).FirstOrDefault();
            }
        }
    }
    #endregion

    #region Implementing ISupportsGetOverView
    public partial class CollectedDatabaseFunctions
    {
        public Dictionary<string, object> ExportDataStructureDefinition()
        {
            if (tsDatabaseActivity?.TraceInfo ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            // Clear all global administration data.
            if (latestmethodHystoryNr == null)
            {
                latestMethodNr = 0;
                latestMethod = null;
                latestmethodname = null;
                latestmethodOrderNr = null;
                latestmethodtype = null;
            }


            var datadef = new Dictionary<string, object>
            {
                        {"Sample_SoftwareVersion", Assembly.GetEntryAssembly().GetName().Version.ToString()},
                        {"Sample_Nr", 0},
                        {"Sample_StartDateTime", DateTimeOffset.Now},
                        {"Sample_EndDateTime", DateTimeOffset.Now},
                        {"Sample_UserNr", null},
                        {"Sample_UserName", "welrora"},
                        {"Sample_UserGroup", "serviceengineer"},
                        {"Sample_FormNr", 0},
                        {"Sample_FormName", "none"},
                        {"Sample_Remark", null},
                        {"Sample_Comparison", null},
                        {"Sample_AutoPrint", false},
                        {"Sample_Passed", 0},
                        {"Sample_Failed", 0},
                        {"Sample_Status", string.Empty},
                        {"Meas_SeqNr", 0},
                        {"Meas_Counter", 0},
                        {"Meas_StartDateTime", DateTimeOffset.Now},
                        {"Meas_EndDateTime", DateTimeOffset.Now},
                        {"Meas_TestTime", null},
                        {"Meas_MethodNr", 0 },
                        {"Meas_MethodOrderNr", 0},
                        {"Meas_MethodHistoryNr",  0},
                        {"Meas_MethodName", "none"},
                        {"Meas_MethodType", "unknown"},
                        {"Meas_MethodTestSpeed", 0 },
                        {"Meas_MethodTestDistance",0},
                        {"Meas_MethodTouchdownForce", null},
                        {"Meas_MethodTouchdownDistance",null},
                        {"Meas_MethodTouchdownSpeed", null},
                        {"Meas_MethodShearheight", null},
                        {"Meas_MethodFallbackForce", null},
                        {"Meas_MethodOvertravelSpeed", null},
                        {"Meas_MethodOvertravelDistance", null},
                        
                        {"Meas_MethodPressureParameters", null },
                        {"Meas_MethodSlopeParameters", null },
                        {"Meas_MethodGraphSettings", null },
                        {"Meas_UserNr", null},
                        {"Meas_UserName", "welrora"},
                        {"Meas_UserGroup", "serviceegineer"},
                        {"Meas_SensorName", "none"},
                        {"Meas_SensorSerial", "unknown"},
                        {"Meas_SensorType", "Pull"},
                        {"Meas_SensorRange", 0.0},
                        {"Meas_TesterName", "unknown"},
                        {"Meas_TesterSerialNr", "unknown"},
                        {"Meas_TesterDescription", "unknown"},
                        {"Meas_TesterLocation", "unknown"},
                        {"Meas_TesterCode", "unknown"},
                        {"Meas_Remark", null},
                        {"Meas_Designation", null},
                        {"Meas_Module", null},
                        {"Meas_MatrixLocation", null},
                        {"Meas_Disabled",false},
                        {"Meas_AutomationNr", 0},
                        {"Meas_AutomationName", null},
                        
                        {"Meas_ResultcodeNr", (byte)0},
                        {"Meas_AutomationRemark", null},

                        {"Meas_ResultcodeIndexNr", 0},
                        {"Meas_ResultcodeGroupNr", 0},
                        {"Meas_ResultcodeName", 0},
                        {"Meas_ResultcodeGroupName", 0},
                        {"Meas_ResultcodePercentage", null},
                        {"Meas_ResultcodeAction", 0},

                        {"Meas_AllowedNrTests", 0},
                        {"Meas_CurrentNrTests", null},
                        {"Meas_XPos",0},
                        {"Meas_YPos",0},
                        {"Meas_ZPos",0},
                        {"Meas_PPos",0},
                        {"Meas_ReIXPos",0},
                        {"Meas_ReIYPos",0},
                        {"Meas_ReIZPos",0},
                        {"Meas_ReIPPos",0},

                        {"Meas_ImagePath", string.Empty},
                        {"Meas_FirstImage",string.Empty},
                        {"Meas_SecondImage",string.Empty},
                        {"Meas_Last", false }
            };
            foreach (var item in Enum.GetNames(typeof(TestResultType)))
            {
                datadef.Add("Result_Correlation" + item, 1.0);
                datadef.Add("Result_" + item, null);
                datadef.Add("Result_PassFail" + item, true);
                datadef.Add("Result_" + item + "_LFL", true);
                datadef.Add("Result_" + item + "_UFL", true);
                datadef.Add("Result_" + item + "_LSL", true);
                datadef.Add("Result_" + item + "_USL", true);
                datadef.Add("Result_" + item + "_LCL", true);
                datadef.Add("Result_" + item + "_UCL", true);
            }
            datadef.Add("Meas_GlobalFail", false);

            lock (syncObject)
            {
                var fields = _dataContext?.FIELD_Fields;
                if (fields != null)
                    foreach (var field in fields)
                    {
                        var fielditemname = "Field_" + field.FIELD_Name;
                        var itemnrname = "FieldItemNr_" + field.FIELD_Name;
                        var itemordername = "FieldOrderNr_" + field.FIELD_Name;
                        if (!datadef.TryGetValue(fielditemname, out object value))
                            datadef.Add(fielditemname, null);
                        if (!datadef.TryGetValue(itemnrname, out value))
                            datadef.Add(itemnrname, null);
                        if (!datadef.TryGetValue(itemordername, out value))
                            datadef.Add(itemordername, null);
                    }
                return datadef;
            }
        }
    }
    #endregion
}
