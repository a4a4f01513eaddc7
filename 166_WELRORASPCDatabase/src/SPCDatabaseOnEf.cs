using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;

using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using UtilsSQLServer;
using System.ComponentModel.Composition.Hosting;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// Provides access to store and retrieve sample and measurement information.
    /// New version of SPCDatabaseOnEfBase for Sigma, using EF and the code-generated proxy classes.
    /// </summary>
    public sealed class SPCDatabaseOnEF : SPCDatabaseOnEfBase, ISPCRepository, IRead<IMethod>, IRead<User>, IAutomationScriptsRepository, ISampleRepository, IMeasurementRepository, IMeasurementResultConverters, ILaunchableAssembly, ILaunchableAssemblyBase, INeedsCompositionService, IComponentNeedsToConstructMethods
    {
        /// <summary>
        /// Set only by SetCompositionService. Reading all methods dereferences it, so composition
        /// must happen first.
        /// </summary>
        private MefBasedComponentFactory<IMethod> methodFactory;

        /// <summary>
        /// Provides access to a Window that shows all the results in this database wrapped in a RetrieveResultsControl.
        /// </summary>
        public UIElement UserControl => new UserControlSPCDatabase(this);

        /// <summary>
        /// Provides the name under which this component can be accessed. 
        /// </summary>
        public string Name => GetType().Name;

        /// <summary>
        /// Extracts a measurement result of a specific type from a result set of measurement results.
        /// </summary>
        /// <param name="testResults">A result set of measurement results, e.g. as they are created by an update of a <see cref="TestResultStorageBatchedQueried"/> object.</param>
        /// <param name="testResultType">The type of the result to be returned.</param>
        /// <returns>The value of the measurement result with the type <paramref name="testResultType"/> that is contained in the result set of measurement results <paramref name="testResults"/>.</returns>
        public double RetrieveMeasurementResult(IEnumerable<ITestResult> testResults, TestResultType testResultType)
        {
            ITestResult result = GetTestResult(testResults, testResultType);

            // A missing result type gives 0.0, so callers cannot tell it apart from a stored zero.
            if (result != null)
            {
                return result.Value;
            }
            return 0.0;
        }

        /// <summary>
        /// Tries to get a specific test result from a result set of measurement results.
        /// </summary>
        /// <param name="testResults">A result set of measurement results, e.g. as they are created by an update of a <see cref="TestResultStorageBatchedQueried"/> object.</param>
        /// <param name="testResultType">The type of measurement result to be extracted from the result set of measurement results <paramref name="testResults"/>.</param>
        /// <returns>A measurement result of the type <paramref name="testResultType"/> if it exists in the result set or <c>null</c> if it does not exist.</returns>
        private static ITestResult GetTestResult(IEnumerable<ITestResult> testResults, TestResultType testResultType)
        {
            // Returns the first match, and later results of the same type are ignored. A null
            // sequence throws.
            foreach (var testResult in testResults)
            {
                if (testResult.TestResultType == testResultType)
                {
                    return testResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the sample with a given unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier (that is, the sample number) of the sample.</param>
        /// <returns>The sample with the ID <paramref name="id"/> or <c>null</c> if such a sample does not exist.</returns>
        public Sample GetSampleById(int id)
        {
            SAMP_Samples dboSample = GetDboSampleById(id);
            if (dboSample == null)
            {
                return null;
            }

            return FromDboSample(dboSample);
        }

        public Sample CreateSample(User user, IMethod method, string testerSerialNumber)
        {
            // Inserts and saves at once, so the returned Sample already carries whatever sample
            // number the store assigned.
            return FromDboSample(CreateDboSample(user, method, testerSerialNumber));
        }

        private SAMP_Samples GetDboSampleById(int id)
        {
            LogSend(nameof(GetDboSampleById));
            // Null when no sample has this number.
            return database.SAMP_Samples.Where(samp => samp.SAMP_SampNr == id).FirstOrDefault();
        }

        /// <summary>
        /// Keyed by sample, measurement and result number together. Null when that result row is
        /// not stored.
        /// </summary>
        public MRES_MeasurementResults GetDboMeasurentResultsByIds(int sample_nr, int measurement_nr, byte result_nr)
        {
            return database.MRES_MeasurementResults.Where(mres => 
                                                            mres.MRES_SampleNr == sample_nr &&
                                                            mres.MRES_MeasurementNr == measurement_nr &&
                                                            mres.MRES_ResultNr == result_nr).FirstOrDefault();
        }

        /// <summary>
        /// Start and end get the same moment. Measurements of this sample copy these four values,
        /// so all of them share one timestamp.
        /// </summary>
        private SAMP_Samples CreateDboSample(User user, IMethod method, string testerSerialNumber)
        {
            // Prepare a timestamp for the database in a format it can work with
            DateTimeOffset.Now.DateTimeOffsettoIntDateIntTime(out int currentSqlServerDate, out int currentSqlServerTime);

            SAMP_Samples sample = new SAMP_Samples
            {
                SAMP_FormNr = 0,
                SAMP_UserHistoryNr = UserGetHistoryNumber(user),
                SAMP_MethodHistoryNr = method != null ? (int?)MethodGetHistoryNumber(method) : null,
                SAMP_TesterSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNumber),
                SAMP_AutoPrint = true,
                SAMP_StartDate = currentSqlServerDate,
                SAMP_StartTime = currentSqlServerTime,
                SAMP_EndDate = currentSqlServerDate,
                SAMP_EndTime = currentSqlServerTime
            };

            // "SAMP_Samples" might need to be changed to a variable if the program is supposed to be able to choose between different system versions
            if (sample.SAMP_MethodHistoryNr == 0)
            {
                // MethodGetHistoryNumber returns 0 when the method has no history row. That 0 is
                // stored as null rather than as a history number.
                sample.SAMP_MethodHistoryNr = null;
            }

            // The entity set name must match the set in the EF model.
            database.AddObject("SAMP_Samples", sample);
            database.SaveChanges();

            return sample;
        }

        /// <summary>
        /// Builds the row only; adding and saving it is left to MeasurementSave. The measurement
        /// must implement IMeasurementRequiringBondTester or the method cast throws.
        /// </summary>
        private MEAS_Measurements FromDboMeasurement(IMeasurement measurement)
        {
            // Get the sample to create the meas, because we need the same timestamp!
            SAMP_Samples dboSample = GetDboSampleById(measurement.SampleNr);
            if (dboSample == null)
            {
                throw new SPCDatabaseException("Measurement has no SampleNr", ApplicationErrors.SampleNotFound);
            }

            // Only a ResultcodeIndex of zero or less is accepted; any positive index throws.
            if (measurement.ResultcodeIndex > 0)
            {
                throw new SPCDatabaseException($"ResultcodeIndex {measurement.ResultcodeIndex} not yet supported for AOI", ApplicationErrors.SampleNotFound);
            }

            // Times come from the parent sample, not from the measurement. MEAS_MeasurementNr is
            // the sequence number.
            MEAS_Measurements meas = new MEAS_Measurements
            {
                MEAS_SampleNr = measurement.SampleNr,
                MEAS_MeasurementNr = measurement.SequenceNr,
                MEAS_Remark = measurement.Remark,
                MEAS_UserHistoryNr = UserGetHistoryNumber(measurement.User),
                MEAS_MethodHistoryNr = MethodGetHistoryNumber(((IMeasurementRequiringBondTester)measurement).Method),
                MEAS_StartDate = dboSample.SAMP_StartDate,
                MEAS_StartTime = dboSample.SAMP_StartTime,
                MEAS_EndDate = dboSample.SAMP_EndDate,
                MEAS_EndTime = dboSample.SAMP_EndTime
            };
            
            return meas;
        }

        /// <summary>
        /// Null when no tester setting has this serial number, which leaves the sample without one.
        /// </summary>
        private int? TryGetTesterSettingNrFromSerialNr(string serialNumber)
        {
            TSET_TesterSetting setting = database.TSET_TesterSetting.Where(tset => tset.TSET_TesterSerialNr == serialNumber).FirstOrDefault();
            if (setting != null)
            {
                return setting.TSET_TesterSettingNr;
            }
            return null;
        }

        private void MeasurementSave(IMeasurement measurement)
        {
            Utils45.LogFunctionCall($"Sample: {measurement.SampleNr}, Measurement: {measurement.SequenceNr}", GetType(), nameof(MeasurementSave));

            var meas = FromDboMeasurement(measurement);
            var sample = GetDboSampleById(measurement.SampleNr);
            // Saved before the results are built, because the result rows refer to it by sample
            // and measurement number.
            database.AddObject("MEAS_Measurements", meas);
            database.SaveChanges();
            // Result rows are added, updated or deleted in the context here and saved right
            // after.
            SaveMeasurementResults(measurement, meas, true);
            database.SaveChanges();
        }

        /// <summary>
        /// Add dbo.MRES_MeasurementResults in dependency on dbo.MEAS_Measurements and dbo.TDEF_TestResultDefinitions
        /// and add/create/remove odbm.vw_MeasurementResults in dependency on dbo.MRES_MeasurementResults and dbo.MEAS_Measurements
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="meas"></param>
        /// <param name="export"></param>
        private void SaveMeasurementResults(IMeasurement measurement, MEAS_Measurements meas, bool export = true)
        {
            // Nothing is written when the method, the result list or the definitions are null.
            if (((IMeasurementRequiringBondTester)measurement).Method != null)
            {
                List<TestResultDefinition> definitions = ((IBasicMethod)((IMeasurementRequiringBondTester)measurement).Method).TestResultDefinitions;
                List<ITestResult> testresults = measurement.TestResults;
                if (testresults != null)
                {
                    if (definitions != null)
                    {
                        // For each definition, a row whose type has no result is deleted.
                        // Otherwise the row is created or updated with limits and the export flag.
                        foreach (TestResultDefinition definition in definitions)
                        {
                            SPCWarnings warnings = ((IBasicMethod)((IMeasurementRequiringBondTester)measurement).Method).SPCWarnings;
                            if (definition != null)
                            {
                                TestResultType testResultType = definition.TestResultType;
                                // The result number is the TestResultType value narrowed to a
                                // byte. The unchecked cast keeps the low byte, e.g. 300 becomes
                                // 44, so enum values must stay within 0 to 255.
                                Byte testresult_nr = (Byte)testResultType;
                                MRES_MeasurementResults mresResult = GetDboMeasurentResultsByIds(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr, testresult_nr);

                                if (testresults.Find((ITestResult t) => t.TestResultType == definition.TestResultType) == null)
                                {
                                    // Remove the existing result from the database if it exists but should not exist.
                                    if (mresResult != null)
                                    {
                                        // Marks the row only; it is removed on SaveChanges.
                                        database.DeleteObject(mresResult);
                                    }
                                }
                                else
                                {
                                    // Existing rows are updated through change tracking, so only
                                    // new rows need AddObject.
                                    bool addMresObject = false;

                                    if (mresResult == null)
                                    {
                                        addMresObject = true;
                                        // Correlation defaults to 1.0 only on new rows; an
                                        // existing row keeps its value.
                                        mresResult = new MRES_MeasurementResults
                                        {
                                            MRES_SampleNr = meas.MEAS_SampleNr,
                                            MRES_MeasurementNr = meas.MEAS_MeasurementNr,
                                            MRES_ResultNr = (byte)definition.TestResultType,
                                            MRES_Correlation = 1.0 // WindowsSPC11-Logic, set defaults for MRES_Correlation
                                        };
                                    }
                                
                                    SPCParameters spcParams = definition.SPCParameters;
                                    if (spcParams != null)
                                    {
                                        // Infinite limits are not written, so a new row keeps the
                                        // entity's initial value and an existing row keeps its old
                                        // limit. NaN is not infinite and is written.
                                        if (!double.IsInfinity(spcParams.LSL))
                                        {
                                            mresResult.MRES_LSL = spcParams.LSL;
                                        }
                                        if (!double.IsInfinity(spcParams.USL))
                                        {
                                            mresResult.MRES_USL = spcParams.USL;
                                        }
                                    }

                                    // write TestResult to database
                                    mresResult.MRES_Export = !export; // In the database the export state is stored as negated bool

                                    //WindowsSPC11-Logic
                                    if (warnings != null)
                                    {
                                        // A fail limit without a value leaves the column
                                        // untouched, as with the spec limits above.
                                        double? spcLowerLimit = warnings.GetLowerFailLimit(definition.TestResultType);
                                        if (spcLowerLimit.HasValue)
                                        {
                                            mresResult.MRES_LFL = spcLowerLimit.Value;
                                        }

                                        double? spcUpperLimit = warnings.GetUpperFailLimit(definition.TestResultType);
                                        if (spcUpperLimit.HasValue)
                                        {
                                            mresResult.MRES_UFL = spcUpperLimit.Value;
                                        }
                                    }
                                    if (addMresObject)
                                    {
                                        database.AddObject("MRES_MeasurementResults", mresResult);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highest history number stored under the user's name, or 0 when there is none. Count and
        /// Max run as separate queries.
        /// </summary>
        private int UserGetHistoryNumber(User user)
        {
            var query = database.UHIS_UserHistory
                .Where(history => history.UHIS_UserName == user.Name)
                .Select(history => history.UHIS_UserHistoryNr);
            if ((query == null) || (query.Count() == 0))
            {
                return 0;
            }
            return query.Max();
        }

        /// <summary>
        /// Same rule for the method number: the highest MHIS_MethodHistoryNr, or 0 without history.
        /// </summary>
        private int MethodGetHistoryNumber(IMethod method)
        {
            var query = database.MHIS_MethodHistory
                .Where(history => history.MHIS_MethodNr == method.Nr)
                .Select(history => history.MHIS_MethodHistoryNr);
            if ((query == null) || (query.Count() == 0))
            {
                return 0;
            }
            return query.Max();
        }

        /// <summary>
        /// Each .Value throws if its column is null. CreateDboSample always fills all four.
        /// </summary>
        private Sample FromDboSample(SAMP_Samples dboSample)
        {
            return new Sample()
            {
                Index = dboSample.SAMP_SampNr,
                StartDate = dboSample.SAMP_StartDate.Value.DatabaseDateAndTime2DateTime(dboSample.SAMP_StartTime.Value),
                EndDate = dboSample.SAMP_EndDate.Value.DatabaseDateAndTime2DateTime(dboSample.SAMP_EndTime.Value)
            };
        }

        /// <summary>
        /// Nr, Name and Destructive from the row overwrite whatever the deserialized bytes carried.
        /// The object must implement IBasicMethod and IMethodRequiringBondTester or the casts
        /// throw.
        /// </summary>
        private IMethod FromDboMethod(METH_Methods dboMethod, Func<byte[], IMethod> FromByteArray)
        {
            // A row without a stored object cannot be rebuilt and is rejected with
            // UnderlyingMethodIsEmpty.
            if (dboMethod.METH_MethodObject == null)
            {
                throw new SPCDatabaseException("METH_MethodObject = null", ApplicationErrors.UnderlyingMethodIsEmpty);
            }
            var method = FromByteArray(dboMethod.METH_MethodObject);
            ((IBasicMethod)method).Nr = dboMethod.METH_MethodNr;
            ((IBasicMethod)method).Name = dboMethod.METH_MethodName;
            ((IMethodRequiringBondTester)method).Destructive = dboMethod.METH_Destructive;
            return method;
        }

        private User FromDboUser(USER_Users dboUser)
        {
            // User settings are stored as bytes holding XML, which are read back through
            // User.ReadXml.
            var byteArrayToString = Utils.ByteArrayToString(dboUser.USER_UserSettings);
            using (StringReader reader = new StringReader(byteArrayToString))
            using (XmlReader xmlReader = XmlReader.Create(reader))
            {
                // Naming conventions include USER_UserObject but it ony contains settings
                User user = new User();
                user.ReadXml(xmlReader);
                return user;
            }
        }

        #region IRead<IMethod>

        /// <summary>
        /// Requires SetCompositionService to have run, otherwise methodFactory is null.
        /// </summary>
        IList<IMethod> IRead<IMethod>.ReadAll()
        {
            return GetAllMethods(methodFactory.ComponentFromByteArray);
        }

        private List<IMethod> GetAllMethods(Func<byte[], IMethod> FromByteArray)
        {
            LogSend(nameof(GetAllMethods));
            var methods = new List<IMethod>();
            // Automation methods are excluded. A row that fails to rebuild is reported and
            // skipped, so one bad row does not stop the list.
            foreach (var dboMethod in database.METH_Methods)
            {
                try
                {
                    if (!dboMethod.METH_AutomationMethods)
                    {
                        methods.Add(FromDboMethod(dboMethod, FromByteArray));
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }
            return methods;
        }
        #endregion IRead<IMethod>

        #region IRead<User>

        IList<User> IRead<User>.ReadAll()
        {
            LogSend(nameof(IRead<User>.ReadAll));
            var users = new List<User>();
            // As with methods, a user that fails to parse is reported and left out.
            foreach (var dboUser in database.USER_Users)
            {
                try
                {
                    users.Add(FromDboUser(dboUser));
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }
            return users;
        }

        #endregion IRead<User>

        #region IMeasurementRepository
        public List<IMeasurement> GetMeasurements()
        {
            LogSend(Utils45.GetNameOfCallingFunction(nameof(GetMeasurements)));
            var measurements = new List<IMeasurement>(); 
            foreach (var meas in database.MEAS_Measurements)
            {
                try
                {
                    // sampels and measurements are currently stored in a compressed format that contains several values, we are not able to write one value only, so we leave this part out
                    // For now, the original Sigma Implentation supports AOI which it has making writing measurements from Sigma  the design choice
                    throw new NotImplementedException("Measurements are stored in files referred to by the dbo");
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }
            return measurements;
        }

        public void SaveMeasurement(IMeasurement measurement)
        {
            MeasurementSave(measurement);
        }
        #endregion IMeasurementRepository

        public void Initialize(CancellationToken cancellationToken)
        {

        }

        /// <summary>
        /// Must run before methods are read, since the factory built here deserializes them.
        /// </summary>
        public void SetCompositionService(ICompositionService compositionService)
        {
            methodFactory = new MefBasedComponentFactory<IMethod>(compositionService);
        }
    }
}
