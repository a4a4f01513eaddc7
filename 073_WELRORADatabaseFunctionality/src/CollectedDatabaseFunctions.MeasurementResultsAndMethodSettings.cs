/*
 * Stores and reads measurement results, measurement times and method settings through the Entity
 * Framework object context `_dataContext`. Nearly every database step runs inside `lock
 * (syncObject)`. SaveMeasurementsResults pairs each stored measurement row with its in-memory
 * measurement by sample and sequence number. It then adds, updates or deletes one result row per
 * test definition and calls SavePendingChanges once at the end. Method settings are kept as XML
 * bytes in `METH_MethodObject` and turned back into IMethod objects through
 * `_xmlDeserializationSupport`. TransferResult and CopyMethod only add objects to the context, so
 * a later SavePendingChanges call is needed to store them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MartinCostello.SqlLocalDb;
using WELRORA.Autograding;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.ResultCodesCore;
using WELRORA.Shapes;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Data.Entity.Core.EntityClient;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : 
        ITesterRepository,
        ISPCDataProviderInterface,
        ISupportsGetOverView,
        ILookupResultCodesService,
        IDisposable,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Syncs result rows with the in-memory test results for each measurement, keyed by sample
        /// number, measurement number and result number. Every row added or updated is handed to
        /// the measurement row through SetSPCResults. All changes go to the database in one
        /// SavePendingChanges call after the loop.
        /// </summary>
        private void SaveMeasurementsResults(List<MEAS_Measurements> dbmeasurements,
            List<IMeasurement> measurements, double corr, bool export)
        {
            // Verbose tracing only logs the method name; the null-conditional check makes a
            // missing trace switch count as tracing off.
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("SaveMeasurementsResults"));

            // With either list empty the method returns before taking the lock, so nothing is
            // changed and SavePendingChanges is not called.
            if (dbmeasurements == null || dbmeasurements.Count == 0)
                return;

            if (measurements == null || measurements.Count == 0)
                return;

            lock (syncObject)
            {
                foreach (var dbmeasurement in dbmeasurements)
                {
                    // Pairs SequenceNr with MEAS_MeasurementNr; stored rows with no matching
                    // measurement are skipped, and with duplicates the first match wins.
                    IMeasurement measurement = measurements.Find(m =>
                        m.SampleNr == dbmeasurement.MEAS_SampleNr && m.SequenceNr == dbmeasurement.MEAS_MeasurementNr);
                    if (measurement != null)
                    {
                        List<TestResultDefinition> testDefinitions = measurement.Method.TestResultDefinitions;
                        List<ITestResult> testResults = measurement.TestResults;
                        SPCWarnings spcWarnings = measurement.Method.SPCWarnings;

                        // If either list is null this measurement keeps its stored results as they
                        // are, and SetSPCResults is not called for it.
                        if (testResults != null && testDefinitions != null)
                        {
                            // Collects only rows created or updated in this pass; rows deleted
                            // below are left out.
                            List<ISPCMeasurementResult> newOrChangedMeasurementDbResultList = new List<ISPCMeasurementResult>();
                            foreach (var definition in testDefinitions)
                            {
                                if (definition != null)
                                {
                                    TestResultType testResultType = definition.TestResultType;
                                    // The result type's enum value, cast to byte, is the third key
                                    // part of a result row, next to sample and measurement number.
                                    byte resultno = (byte)testResultType;
                                    MRES_MeasurementResults dbresult = GetMeasurementResult(dbmeasurement.MEAS_SampleNr,
                                        dbmeasurement.MEAS_MeasurementNr, resultno);
                                    ITestResult testResult =
                                        testResults.Find(t => t.TestResultType == definition.TestResultType);
                                    if (testResult == null) //delete from database if not present in measurement (anymore)
                                    {
                                        if (dbresult != null)
                                        {
                                            // DeleteObject only marks the row in the context; it
                                            // leaves the table at the SavePendingChanges call
                                            // after the loop.
                                            _dataContext.DeleteObject(dbresult);
                                        }
                                    }
                                    else
                                    {
                                        // Tracks whether the row still has to be added to the
                                        // context after its fields are filled.
                                        bool isnew = false;
                                        if (dbresult == null)
                                        {
                                            isnew = true;
                                            dbresult = new MRES_MeasurementResults()
                                            {
                                                MRES_SampleNr = dbmeasurement.MEAS_SampleNr,
                                                MRES_MeasurementNr = dbmeasurement.MEAS_MeasurementNr,
                                                MRES_ResultNr = (byte)definition.TestResultType,
                                            };
                                            // Correlation is set only when a row is created, so
                                            // existing rows keep their first value. For example,
                                            // with corr 0.95 a new row gets 0.95 if its type
                                            // supports a correlation factor, and 1 if it does not.
                                            if (TestResultTypeClass.TestTypeSupportsCorrelationFactor(testResultType))
                                                dbresult.MRES_Correlation = corr;
                                            else
                                                dbresult.MRES_Correlation = 1;
                                        }

                                        // Limits are reset on every save, so a limit removed from
                                        // the definition does not stay behind. Spec and fail
                                        // limits default to double.MinValue/MaxValue as open
                                        // bounds, while control limits default to null.
                                        dbresult.MRES_LSL = double.MinValue;
                                        dbresult.MRES_USL = double.MaxValue;
                                        dbresult.MRES_LFL = double.MinValue;
                                        dbresult.MRES_UFL = double.MaxValue;
                                        dbresult.MRES_LCL = null;
                                        dbresult.MRES_UCL = null;

                                        SPCParameters spcParameters = definition.SPCParameters;
                                        if (spcParameters != null)
                                        {
                                            // Infinite values mean no limit here; for example an
                                            // LSL of negative infinity leaves MRES_LSL at
                                            // double.MinValue.
                                            if (!double.IsInfinity(spcParameters.LSL))
                                                dbresult.MRES_LSL = spcParameters.LSL;
                                            if (!double.IsInfinity(spcParameters.USL))
                                                dbresult.MRES_USL = spcParameters.USL;
                                            if (!double.IsInfinity(spcParameters.LCL))
                                                dbresult.MRES_LCL = spcParameters.LCL;
                                            if (!double.IsInfinity(spcParameters.UCL))
                                                dbresult.MRES_UCL = spcParameters.UCL;
                                        }
                                        // The column holds the inverse of the argument: export
                                        // true stores false, and export false stores true.
                                        dbresult.MRES_Export = !export;

                                        if (spcWarnings != null)
                                        {
                                            // Fail limits come per result type from the method's
                                            // SPC warnings; a null answer keeps the open default
                                            // set above.
                                            double? lfl = spcWarnings.GetLowerFailLimit(definition.TestResultType);
                                            if (lfl != null)
                                                dbresult.MRES_LFL = (double)lfl.Value;
                                            double? ufl = spcWarnings.GetUpperFailLimit(definition.TestResultType);
                                            if (ufl != null)
                                                dbresult.MRES_UFL = (double)ufl.Value;
                                        }

                                        dbresult.MRES_SensorHistoryNr = dbmeasurement.MEAS_SensorHistoryNr;
                                        dbresult.MRES_Result = testResult.Value;

                                        // Only new rows are added; existing rows are already
                                        // tracked by the context, so their changed fields are
                                        // stored on save.
                                        if (isnew)
                                            _dataContext.AddObject("MRES_MeasurementResults", dbresult);
                                        newOrChangedMeasurementDbResultList.Add(dbresult);
                                    }
                                }
                            }

                            // Runs even when the list is empty, for example when every
                            // definition's result was missing and only deletions happened.
                            dbmeasurement.SetSPCResults(newOrChangedMeasurementDbResultList);
                        }
                    }
                }

                // One save inside the lock covers all additions, updates and deletions from every
                // measurement in the batch.
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Writes start and end times for each matched measurement through the context's
        /// StoreMeasurementDateTimes call. It then reads the resulting date and time columns back
        /// onto the row objects. SavePendingChanges is not called here.
        /// </summary>
        private void SaveMeasurementsDateTime(List<MEAS_Measurements> dbmeasurements,
            List<IMeasurement> measurements)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("SaveMeasurementsDateTime"));

            if (dbmeasurements == null || dbmeasurements.Count == 0)
                return;

            if (measurements == null || measurements.Count == 0)
                return;

            lock (syncObject)
            {
                foreach (var dbmeasurement in dbmeasurements)
                {
                    IMeasurement measurement = measurements.Find(m =>
                        m.SampleNr == dbmeasurement.MEAS_SampleNr && m.SequenceNr == dbmeasurement.MEAS_MeasurementNr);
                    if (measurement != null)
                    {
                        // Each time has its own Offset added before storing. For a DateTimeOffset
                        // of 10:00 at +02:00 this passes 12:00, shifting the clock value by the
                        // offset.
                        _dataContext.StoreMeasurementDateTimes(dbmeasurement.MEAS_SampleNr, dbmeasurement.MEAS_MeasurementNr, measurement.StartTime + measurement.StartTime.Offset, measurement.EndTime + measurement.EndTime.Offset);
                        int? strdate, strtime, enddate, endtime;
                        // Reads the stored columns back from the database, so the in-memory row
                        // shows what the store call wrote and not a locally computed value.
                        TryGetDatesandTimesfromSampleNrMeasurementNr(dbmeasurement.MEAS_SampleNr, dbmeasurement.MEAS_MeasurementNr,
                            out strdate, out strtime, out enddate, out endtime);
                        dbmeasurement.MEAS_StartDate = strdate;
                        dbmeasurement.MEAS_StartTime = strtime;
                        dbmeasurement.MEAS_EndDate = enddate;
                        dbmeasurement.MEAS_EndTime = endtime;
                    }
                }
            }
        }

        /// <summary>
        /// Passes every argument to MeasurementsSave and converts the result to a list typed as
        /// ISPCMeasurement.
        /// </summary>
        public IList<ISPCMeasurement> SPCMeasurementsSave(List<IMeasurement> measurements, byte? percentage, bool grr,
            double corr, bool export, int? automationnr, int? positionnr, string matrixLocationsIdentifier = null)
        {
            return MeasurementsSave(measurements, percentage, grr, corr, export, automationnr, positionnr, matrixLocationsIdentifier).ToList<ISPCMeasurement>();
        }

        /// <summary>
        /// Starts at 1 and scans the measurement's results in ascending result number. Each result
        /// whose type supports a correlation factor overwrites the value, so the last such result
        /// wins. With no results, or none of a supporting type, it returns 1.
        /// </summary>
        public double GetCorrelationFactor(MEAS_Measurements meas)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("GetCorrelationFactor"));

            lock (syncObject)
            {
                double corr = 1;
                List<MRES_MeasurementResults> measurementResults = GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
                if (measurementResults != null && measurementResults.Count() > 0)
                {
                    foreach (MRES_MeasurementResults measurementResult in measurementResults)
                    {
                        if (TestResultTypeClass.TestTypeSupportsCorrelationFactor((TestResultType)measurementResult.MRES_ResultNr))
                            corr = measurementResult.MRES_Correlation;
                    }
                }
                return corr;
            }
        }

        /// <summary>
        /// Only MEAS_Measurements instances are looked up; any other ISPCMeasurement implementation
        /// gets 1.
        /// </summary>
        public double GetSPCCorrelationFactor(ISPCMeasurement spcMeasurement)
        {
            MEAS_Measurements meas = spcMeasurement as MEAS_Measurements;
            if (meas != null)
                return GetCorrelationFactor(meas);
            return 1;
        }

        /// <summary>
        /// Reads the four date and time columns of one measurement with four separate queries. If
        /// no row matches, each output stays null.
        /// </summary>
        public void TryGetDatesandTimesfromSampleNrMeasurementNr(int sample_nr, int meas_nr, out int? strdate, out int? strtime, out int? enddate, out int? endtime)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("TryGetDatesandTimesfromSampleNrMeasurementNr"));

            // Outputs are cleared first, so an exception or a missing row never leaves them
            // unassigned.
            strdate = null;
            strtime = null;
            enddate = null;
            endtime = null;

            lock (syncObject)
            {
                try
                {
                    IQueryable<int?> q =
                        from meas in _dataContext.MEAS_Measurements
                        where (meas.MEAS_SampleNr == sample_nr && meas.MEAS_MeasurementNr == meas_nr)
                        select meas.MEAS_StartDate;
                    // The queries run in this order: start date, end date, start time, end time.
                    // If one throws, the values read before it are kept and the rest stay null.
                    strdate = q.FirstOrDefault();

                    IQueryable<int?> q2 =
                        from meas in _dataContext.MEAS_Measurements
                        where (meas.MEAS_SampleNr == sample_nr && meas.MEAS_MeasurementNr == meas_nr)
                        select meas.MEAS_EndDate;
                    enddate = q2.FirstOrDefault();

                    IQueryable<int?> q3 =
                        from meas in _dataContext.MEAS_Measurements
                        where (meas.MEAS_SampleNr == sample_nr && meas.MEAS_MeasurementNr == meas_nr)
                        select meas.MEAS_StartTime;
                    strtime = q3.FirstOrDefault();

                    IQueryable<int?> q4 =
                        from meas in _dataContext.MEAS_Measurements
                        where (meas.MEAS_SampleNr == sample_nr && meas.MEAS_MeasurementNr == meas_nr)
                        select meas.MEAS_EndTime;
                    endtime = q4.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    // The exception is handled here and not rethrown, so callers only see null
                    // outputs.
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Returns the single row for the three-part key, or null when none exists.
        /// </summary>
        public MRES_MeasurementResults GetMeasurementResult(int sample_nr, int measurement_nr, byte result_nr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("GetMeasurementResult"));

            lock (syncObject)
            {
                return _dataContext.MRES_MeasurementResults.Where(mres =>
                    mres.MRES_SampleNr == sample_nr && mres.MRES_MeasurementNr == measurement_nr &&
                    mres.MRES_ResultNr == result_nr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns a list sorted by result number, and an empty list when the measurement has no
        /// results.
        /// </summary>
        public List<MRES_MeasurementResults> GetMeasurementResults(int sample_nr, int measurement_nr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("GetMeasurementResults"));

            lock (syncObject)
            {
                return _dataContext.MRES_MeasurementResults.Where(mres =>
                    mres.MRES_SampleNr == sample_nr && mres.MRES_MeasurementNr == measurement_nr).OrderBy(res => res.MRES_ResultNr).ToList();
            }
        }

        /// <summary>
        /// Copies a result row under a new sample and measurement number and adds it to the context
        /// without saving. Limits are not copied and keep their defaults. On an exception it
        /// reports the error and returns null.
        /// </summary>
        private MRES_MeasurementResults TransferResult(MRES_MeasurementResults result, int samplenr, int measnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("TransferResult"));

            try
            {
                MRES_MeasurementResults dbOutResult = new MRES_MeasurementResults()
                    {
                        MRES_Correlation = result.MRES_Correlation,
                        MRES_Export = result.MRES_Export,
                        MRES_MeasurementNr = measnr,
                        MRES_Result = result.MRES_Result,
                        MRES_ResultNr = result.MRES_ResultNr,
                        MRES_SampleNr = samplenr,
                        MRES_SensorHistoryNr = result.MRES_SensorHistoryNr
                    };
                lock (syncObject)
                {
                    _dataContext.AddObject("MRES_MeasurementResults", dbOutResult);
                }
                return dbOutResult;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when the methods table is empty, otherwise the highest method number.
        /// </summary>
        private int GetMaximumMethodNr()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("GetMaximumMethodNr"));

            lock (syncObject)
            {
                IQueryable<int> q = from meth in _dataContext.METH_Methods select meth.METH_MethodNr;
                if (q == null || q.Count() == 0)
                    return 0;
                return q.Max();
            }
        }

        /// <summary>
        /// Builds a new method row from an existing one and adds it to the context without saving.
        /// The result code fields and sensor force range are copied from the source row, and
        /// everything else comes from method_settings.
        /// </summary>
        public METH_Methods CopyMethod(METH_Methods cop_method, IMethod method_settings, string copymethodheader)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("CopyMethod"));

            lock (syncObject)
            {
                METH_Methods newMethod = new METH_Methods();
                newMethod.METH_AutoResultcode = cop_method.METH_AutoResultcode;
                newMethod.METH_ResultcodeGroupNr = cop_method.METH_ResultcodeGroupNr;
                newMethod.METH_ResultcodeIndex = cop_method.METH_ResultcodeIndex;
                newMethod.METH_SensorMaxForceRange = cop_method.METH_SensorMaxForceRange;
                // The name is written into the caller's method_settings before it is copied. With
                // no header and a highest method number of 7, "Tensile" becomes "Tensile copy 8";
                // with a header it is the header followed by the source name.
                if (copymethodheader == null)
                {
                    method_settings.Name = cop_method.METH_MethodName + " copy " + (GetMaximumMethodNr() + 1).ToString();
                }
                else
                    method_settings.Name = copymethodheader + cop_method.METH_MethodName;
                MethodCopyFromSetting(newMethod, method_settings);

                _dataContext.AddObject("METH_Methods", newMethod);
                return newMethod;
            }
        }

        /// <summary>
        /// Throws CollectedDatabaseFunctionsException with CannotFindMethodByNumber when no method
        /// is returned.
        /// </summary>
        public METH_Methods GetMethodByNumber(int methodNr)
        {
            lock (syncObject)
            {
                METH_Methods method = TryGetMethodByNumber(methodNr, true);
                if (method != null)
                {
                    return method;
                }
                throw new CollectedDatabaseFunctionsException(
                    string.Format("Can't find method with number {0}", methodNr),
                    ApplicationErrorsDb.CannotFindMethodByNumber);
            }
        }

        /// <summary>
        /// Builds or updates the method row without committing, then saves pending changes under
        /// the same lock, so both steps run as one unit for other threads.
        /// </summary>
        public METH_Methods MethodSave(IMethod method)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("MethodSave"));

            lock (syncObject)
            {
                METH_Methods retval = MethodSaveWithoutCommit(method);
                SavePendingChanges();
                return retval;
            }
        }

        /// <summary>
        /// Turns the byte column into a string and reads it as XML into an IMethod. It returns null
        /// for a null row or a null blob.
        /// </summary>
        public IMethod GetMethodSetting(METH_Methods method)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("GetMethodSetting"));

            if (method != null && method.METH_MethodObject != null)
            {
                using (StringReader stringReader = new StringReader(Utils.ByteArrayToString(method.METH_MethodObject)))
                {
                    using (var xmlReader = XmlReader.Create(stringReader))
                    {
                        try
                        {
                            IMethod retval = _xmlDeserializationSupport.ReadMethod(xmlReader);
                            // Number, name and destructive flag are taken from the row's columns,
                            // so they override whatever the serialized XML held.
                            retval.Nr = method.METH_MethodNr;
                            retval.Name = method.METH_MethodName;
                            retval.Destructive = method.METH_Destructive;
                            return retval;
                        }
                        catch (FileNotFoundException fnfex)
                        {
                            // Only FileNotFoundException and ObjectFactoryException are caught and
                            // turned into a null result; any other exception reaches the caller.
                            Utils.HandleException(fnfex, false);
                        }
                        catch (ObjectFactoryException ofex)
                        {
                            Utils.HandleException(ofex, false);
                        }
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike GetMethodSetting, no exceptions are caught and Nr, Name and Destructive come only
        /// from the XML itself.
        /// </summary>
        public IMethod GetMethodSettingFromString(string methodstring)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("GetMethodSettingFromString"));

            using (StringReader stringReader = new StringReader(methodstring))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    return _xmlDeserializationSupport.ReadMethod(xmlReader);
                }
            }
        }

        public string MethodSettingtoString(IMethod methodsetting)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("MethodSettingtoString"));

            // Writes the XML under a "Method" root with type information; a setting that does not
            // implement IXmlSerializable is passed on as null.
            return XmlUtils.XmlWriteWithTypeInfo("Method", methodsetting as IXmlSerializable);
        }

        /// <summary>
        /// Detaches the view row before returning it, so later changes by the caller are not
        /// tracked by the context. Returns null when no row has that method number.
        /// </summary>
        private ISPCMethods TryGetSPCMethodForMethodNr(int methodNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(Utils45.GetNameOfCallingFunction("TryGetSPCMethodForMethodNr"));

            lock (syncObject)
            {
                View_METH_Methods spcmethodview = _dataContext.View_METH_Methods.Where(view => view.METH_MethodNr == methodNr).FirstOrDefault();
                if (spcmethodview != null)
                    _dataContext.Detach(spcmethodview);
                return spcmethodview;
            }
        }

        /// <summary>
        /// Sets the tester and user-group filter flags on each method in the list, after detaching
        /// it from the context so the flags are not saved. A null or empty list is left untouched.
        /// </summary>
        private void SetFiltersForSPCMethodList(List<ISPCMethods> spcmethodlist, IQueryable<int> filterOnTesterQuery)
        {
            if (spcmethodlist != null && spcmethodlist.Count > 0)
            {
                // The current user's group number is looked up once for the whole list, even when
                // user-group filtering is off.
                bool removeFiltersForUsergroup = !_databaseFunctionalityParameters.FilterOnUserGroup;
                byte currentUserGroupNr = GetUserGroupForUser(_databaseFunctionalityParameters.CurrentUser);

                foreach (ISPCMethods spcmethod in spcmethodlist)
                {
                    _dataContext.Detach(spcmethod);
                    // A null tester query means no tester filter, so every method is shown as not
                    // filtered.
                    if (filterOnTesterQuery == null)
                    {
                        spcmethod.FilteredForTester = false;
                    }
                    else
                    {
                        // Contains on the IQueryable runs one database query per method in the
                        // list.
                        spcmethod.FilteredForTester = filterOnTesterQuery.Contains(spcmethod.MethodNr);
                    }
                    if (removeFiltersForUsergroup)
                    {
                        spcmethod.FilteredForUserGroup = false;
                    }
                    else
                    {
                        // A method is marked as filtered when it has an exclusion row for the
                        // current user's group.
                        IQueryable<int> filteronusersgroup =
                            from meug in _dataContext.MEUG_MethodsNotForUserGroup
                            where (meug.MEUG_MethodNr == spcmethod.MethodNr && meug.MEUG_UserGroupNr == currentUserGroupNr)
                            select meug.MEUG_MethodNr;
                        // The query already selects only this method's number, so Contains is true
                        // exactly when such an exclusion row exists.
                        spcmethod.FilteredForUserGroup = filteronusersgroup.Contains(spcmethod.MethodNr);
                    }
                }
            }
        }
    }

}
