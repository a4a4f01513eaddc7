/*
 * Saves measurements to the database and to detail files, and deletes them again. MeasurementsSave
 * is the core save: it works out tester, method, sensor and user history numbers once from the
 * first measurement and builds one MEAS_Measurements row per measurement. It writes each detail
 * file, then calls SaveMeasurementPositions, SaveMeasurementsResults and SaveMeasurementsDateTime
 * in that order. Each of these three matches rows back to measurements by sample and sequence
 * number. DeleteMeasurement reverses this: it removes the detail file and picture files, then the
 * result rows, the measurement row and possibly its emptied sample. All database work shares
 * _dataContext under syncObject.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Utils.SQLServer;
using WelroRa.Framework.Core;
using WELRORA.CondorSigma.Properties;
using WELRORA.MeasurementResultStatistics.Statistics;
using WELRORA.QueryModel;
using WELRORA.QueryModel.Core.Model;
using WELRORA.QueryModel.WPF.Framework.Core;
using WELRORA.QueryModel.WPF.Framework.DataContracts;
using WELRORA.ResultCodesCore.Core;
using WELRORA.ResultCodesCore.Database;
using WELRORA.Shapes;
using WELRORA.SigmaInterfaces;
using WELRORA.SPC.Utility.ExtensionMethods;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel;
using WELRORA.SPCModel.Command;
using WELRORA.SPCModel.Command.Interface;
using WELRORA.SharedClasses;
using WELRORA.Statistics.Statistics;
using WELRORA.Utils.MvvmFoundation.Wpf;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged.SPC;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// File deletion and database deletion sit in separate try blocks, so a failure removing
        /// files is handled and the database rows are still deleted. When currentsample is true the
        /// sample row is kept even if this was its last measurement.
        /// </summary>
        public void DeleteMeasurement(MEAS_Measurements measurement, bool currentsample)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction("DeleteMeasurement"));

            try
            {
                // The path is built from ResultsDir, sample number and measurement number, the
                // same way MeasurementSaveDetails builds it on save, so the file written there is
                // the one found here.
                string filename = BaseMeasurement.SuggestPathNameMeasurement(machineParameters.ResultsDir, measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr);

                // If the plain file is missing, the same name with ".gz" appended is tried
                // instead; if neither exists nothing is deleted and no error is raised.
                if (!File.Exists(filename))
                {
                    filename += ".gz";
                }
                if (File.Exists(filename))
                {
                    // Any file whose attributes do not include Normal, for example a read-only
                    // file, is reset to Normal first, because File.Delete fails on read-only
                    // files.
                    if ((File.GetAttributes(filename) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(filename, FileAttributes.Normal);
                    }

                    File.Delete(filename);
                }

                //Also camera images
                DirectoryInfo di = new DirectoryInfo(SPCModel.SPCModel.GetApplicationDirectories().PictureDir);
                if (di != null)
                {
                    // Every file in the picture directory that matches the measurement's
                    // MeasurementPicturePattern is deleted. If the directory does not exist,
                    // GetFiles throws and the catch below handles it.
                    FileInfo[] files = di.GetFiles(measurement.MeasurementPicturePattern);
                    if (!files.IsNullOrEmpty())
                    {
                        foreach (FileInfo file in files)
                        {
                            file.Delete();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                UtilsManaged.Utils.HandleException(x);
            }


            // The database steps run under syncObject so they cannot interleave with saves that
            // use the same _dataContext.
            lock (syncObject)
            {
                try
                {
                    // The sample is looked up before the measurement is deleted, so that it can
                    // still be removed afterwards if no measurements remain.
                    SAMP_Samples sample = TryGetSampleFromNr(measurement.MEAS_SampleNr);

                    var res = GetMeasurementResults(measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr);
                    foreach (MRES_MeasurementResults mRES_MeasurementResults in res)
                        _dataContext.DeleteObject(mRES_MeasurementResults);

                    // The result rows are committed as deleted before the measurement row is
                    // deleted and committed, so the dependent rows are gone before their parent.
                    SavePendingChanges();

                    _dataContext.DeleteObject(measurement);
                    SavePendingChanges();

                    if (! currentsample)
                    {
                        if (sample != null)
                        {
                            // This query runs after the delete has been saved, so it counts only
                            // the measurements still left in the sample.
                            var items = (from meas in _dataContext.MEAS_Measurements
                                         where meas.MEAS_SampleNr == sample.SAMP_SampNr
                                         orderby meas.MEAS_MeasurementNr descending
                                         select meas);

                            // Example: deleting measurement 1 of a sample that held only that
                            // measurement leaves a count of 0, so the sample row is deleted too.
                            if ((items != null) && (items.Count() == 0))
                            {
                                _dataContext.DeleteObject(sample);
                                SavePendingChanges();
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    UtilsManaged.Utils.HandleException(x);
                }
            }
        }

        /// <summary>
        /// Only a MEAS_Measurements instance is deleted; any other ISPCMeasurement implementation
        /// is ignored without error.
        /// </summary>
        public void DeleteSPCMeasurement(ISPCMeasurement spcMeasurement, bool currentsample)
        {
            MEAS_Measurements measurement = spcMeasurement as MEAS_Measurements;
            if (measurement != null)
            {
                DeleteMeasurement(measurement, currentsample);
            }
        }


        /// <summary>
        /// Writes the details to the path the caller gives, instead of the path derived from
        /// ResultsDir.
        /// </summary>
        public void MeasurementSaveDetailsInFile(string pathName, IMeasurement measurement, int sampleNr, int measurementNr)
        {
            sMeasurementSaveDetails(pathName, measurement, sampleNr, measurementNr);
        }


        /// <summary>
        /// The target path comes from machineParameters.ResultsDir plus the sample and measurement
        /// numbers, which is the path DeleteMeasurement later looks for.
        /// </summary>
        public void MeasurementSaveDetails(IMeasurement measurement, string directory, int sampleNr, int measurementNr)
        {
            sMeasurementSaveDetails(
                BaseMeasurement.SuggestPathNameMeasurement(machineParameters.ResultsDir, sampleNr, measurementNr)
                , measurement, sampleNr, measurementNr);
        }

        /// <summary>
        /// The measurement's SampleNr and SequenceNr are overwritten with the numbers passed in, so
        /// the serialized content agrees with the file name. This changes the caller's object. The
        /// measurement is written as IXmlSerializable under the root name "Measurement", and
        /// compression follows the CompressMeasurementFiles setting.
        /// </summary>
        static void sMeasurementSaveDetails(string pathName, IMeasurement measurement, int sampleNr, int measurementNr)
        {
            if (measurement.SampleNr != sampleNr)
            {
                measurement.SampleNr = sampleNr;
            }
            if (measurement.SequenceNr != measurementNr)
            {
                measurement.SequenceNr = measurementNr;
            }

            XmlUtils.XmlWriteWithTypeInfoFile(pathName, "Measurement", (measurement as IXmlSerializable), Settings.Default.CompressMeasurementFiles);
        }


        /// <summary>
        /// Every output is set to null first, so when no position row exists the caller receives
        /// all nulls. Otherwise the first MRPO_MeasurementPositions row for the measurement's
        /// sample and measurement number supplies them. X/Y/Z/P are the start position, and the
        /// S-prefixed columns are the tester reference point that SaveMeasurementPositions writes.
        /// </summary>
        void TryGetMeasurementPosition(MEAS_Measurements measurement, out double? x, out double? y, out double? z, out double? p, out double? reIx, out double? reIy, out double? reIz, out double? reIp)
        {
            x = null;
            y = null;
            z = null;
            p = null;

            reIx = null;
            reIy = null;
            reIz = null;
            reIp = null;
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction("TryGetMeasurementPosition"));

            lock (syncObject)
            {
                MRPO_MeasurementPositions position = _dataContext.MRPO_MeasurementPositions.Where(mpos => mpos.MRPO_SampleNr == measurement.MEAS_SampleNr && mpos.MRPO_MeasurementNr == measurement.MEAS_MeasurementNr).FirstOrDefault();
                if (position != null)
                {
                    x = position.MRPO_X;
                    y = position.MRPO_Y;
                    z = position.MRPO_Z;
                    p = position.MRPO_P;

                    reIx = position.MRPO_SX;
                    reIy = position.MRPO_SY;
                    reIz = position.MRPO_SZ;
                    reIp = position.MRPO_SP;
                }
            }
        }



        /// <summary>
        /// Wraps a single measurement in a one-element list for MeasurementsSave and returns the
        /// first created row, or null.
        /// </summary>
        public MEAS_Measurements MeasurementSave(IMeasurement measurement, byte? percentage, bool grr, double corr, bool export, int? automationnr, int? positionnr, string matrixLocationsIdentifier = null)
        {
            List<MEAS_Measurements> dbmeasurements = MeasurementsSave(new List<IMeasurement> { measurement }, percentage, grr, corr, export, automationnr, positionnr, matrixLocationsIdentifier);
            if (dbmeasurements == null)
                return null;
            return dbmeasurements.FirstOrDefault();
        }

        /// <summary>
        /// Same as MeasurementSave, but the row is returned as ISPCMeasurement.
        /// </summary>
        public ISPCMeasurement SPCMeasurementSave(IMeasurement measurement, byte? percentage, bool grr, double corr, bool export, int? automationnr, int? positionnr, string matrixLocationsIdentifier = null)
        {
            List<MEAS_Measurements> dbmeasurements = MeasurementsSave(new List<IMeasurement> { measurement }, percentage, grr, corr, export, automationnr, positionnr, matrixLocationsIdentifier);
            if (dbmeasurements == null)
                return null;
            return dbmeasurements.FirstOrDefault();
        }


        /// <summary>
        /// Returns null for a null or empty list. Everything shared is taken from the first
        /// measurement: the sample, tester, method, sensor and user history numbers. Every row in
        /// the batch therefore gets these values, and all rows get the first measurement's sample
        /// number. The whole save runs under syncObject.
        /// </summary>
        List<MEAS_Measurements> MeasurementsSave(List<IMeasurement> measurements, byte? percentage, bool grr, double correlation, bool export, int? automationNr, int? positionNr, string matrixLocationsIdentifier = null)
        {
            if ((measurements == null) || (measurements.Count == 0))
                return null;

            List<MEAS_Measurements> dbmeasurements = new List<MEAS_Measurements>();

            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction("MeasurementsSave"));

            Stopwatch sw = new Stopwatch();
            sw.Start();

            lock (syncObject)
            {
                IMeasurement firstMeasurement = measurements.FirstOrDefault();
                SAMP_Samples sample = TryGetSampleFromNr(firstMeasurement.SampleNr);
                ITester tester = (firstMeasurement as IMeasurementRequiringBondTester)?.Tester;

                //Because the measurements are put in a set in the Automation command this should be constant.
                int testerHistoryNumber = TesterGetHistoryNumber(tester?.SerialNumber);
                // A result of 0, which is also what a missing tester serial number leads to here,
                // makes the code fall back to the latest tester history number.
                if (testerHistoryNumber == 0)
                {
                    testerHistoryNumber = GetLatestTesterHistoryNumber();
                }

                // The method history number is computed once here; it is stored on each row only
                // when grr is false.
                int methodHistoryNumber = MethodGetHistoryNumber((firstMeasurement as IMeasurementRequiringBondTester).Method);

                int? sensorHistoryNr = null;
                // The sensor is chosen in this order: the measurement's own sensor assembly, then
                // the tester's currently active assembly, then the sample's stored sensor history
                // number, and finally the latest sensor history number. In the last two cases
                // sensor stays null, so no tool counter is computed below.
                var sensor = (firstMeasurement as IMeasurementRequiringBondTester).SensorAssembly;
                if ((firstMeasurement as IMeasurementRequiringBondTester).SensorAssembly != null)
                {
                    sensor = (firstMeasurement as IMeasurementRequiringBondTester).SensorAssembly;
                    sensorHistoryNr = SensorGetHistoryNumber((firstMeasurement as IMeasurementRequiringBondTester).SensorAssembly);
                }
                else if (tester?.CurrentlyActiveSensorAssembly != null)
                {
                    sensor = tester.CurrentlyActiveSensorAssembly;
                    sensorHistoryNr = SensorGetHistoryNumber(tester.CurrentlyActiveSensorAssembly); 
                }
                else
                {
                    if (sample.SAMP_SensorHistoryNr.HasValue)
                        sensorHistoryNr = sample.SAMP_SensorHistoryNr;
                    else
                        sensorHistoryNr = GetLatestSensorHistoryNr();
                }

                int userHistoryNumber = 0;
                // The measurement's own user is used if set; otherwise the current user from
                // machineParameters is used.
                if (firstMeasurement.User != null)
                {
                    userHistoryNumber = UserGetHistoryNumber(firstMeasurement.User);
                }
                else
                {
                    userHistoryNumber = UserGetHistoryNumber(machineParameters.CurrentUser);
                }

                // NrOfTests minus the batch size gives the counter before this batch, and it is
                // incremented before each row. Example: with NrOfTests 120 and three measurements
                // the start is 117, and the rows get 118, 119 and 120. If the sensor is missing,
                // invalid or has no info, the tool counter stays null.
                int? sensorCounter = null;
                if ((sensor != null) && sensor.IsValid())
                {
                    ISensorSpecificInfo info = machineParameters.GetSensorSpecificInfo(sensor.GetSensorSerialNumber());
                    if (info != null)
                    {
                        sensorCounter = info.NrOfTests - measurements.Count;
                    }
                }

                foreach (IMeasurement measurement in measurements)
                {
                    MEAS_Measurements dbmeasurement = new MEAS_Measurements();
                    // The row's sample number comes from the resolved sample, and its measurement
                    // number comes from the measurement's SequenceNr.
                    dbmeasurement.MEAS_SampleNr = sample.SAMP_SampNr;
                    dbmeasurement.MEAS_MeasurementNr = measurement.SequenceNr;
                    dbmeasurement.MEAS_AutomationDesignation = measurement.AutomationDesignation;
                    dbmeasurement.MEAS_Remark = measurement.Remark;
                    dbmeasurement.MEAS_Percentage = percentage;
                    dbmeasurement.MEAS_ResultcodeIndex = null;

                    dbmeasurement.MEAS_TestTime = measurement.TestTimeInSeconds;
                    dbmeasurement.MEAS_AutomationNr = automationNr;
                    dbmeasurement.MEAS_AutomationPositionNr = positionNr;

                    dbmeasurement.MEAS_TesterHistoryNr = testerHistoryNumber;
                    dbmeasurement.MEAS_SensorHistoryNr = sensorHistoryNr;
                    dbmeasurement.MEAS_MatrixLocationsIdentifier = matrixLocationsIdentifier;
                    // A measurement that carries an exception in Ex is saved as disabled, with the
                    // exception message as its remark instead of the measurement's own remark.
                    dbmeasurement.MEAS_Disabled = measurement.Ex != null;
                    dbmeasurement.MEAS_Remark = measurement.Ex != null ? measurement.Ex.Message : measurement.Remark;

                    if (sensorCounter != null)
                    {
                        sensorCounter++;
                    }
                    dbmeasurement.MEAS_ToolCounter = sensorCounter;

                    // GRR measurements are stored without a method history number.
                    if (grr)
                    {
                        dbmeasurement.MEAS_MethodHistoryNr = null;
                    }
                    else
                    {
                        dbmeasurement.MEAS_MethodHistoryNr = methodHistoryNumber;
                    }

                    dbmeasurement.MEAS_UserHistoryNr = userHistoryNumber;

                    // Rows are only added to the context here. They are first committed by the
                    // SavePendingChanges call inside SaveMeasurementPositions.
                    _dataContext.AddObject("MEAS_Measurements", dbmeasurement);
                    dbmeasurements.Add(dbmeasurement);

                    // The detail file path uses the measurement's own SampleNr and SequenceNr, and
                    // the file is written before any database commit.
                    MeasurementSaveDetails(
                        measurement
                        , machineParameters.ResultsDir
                        , measurement.SampleNr, measurement.SequenceNr);
                }

                // Positions come first, then results, then date/times. SaveMeasurementsDateTime
                // addresses rows by sample and measurement number, and the earlier
                // SavePendingChanges calls have committed those rows by the time it runs.
                SaveMeasurementPositions(dbmeasurements, measurements);
                SaveMeasurementsResults(dbmeasurements, measurements, correlation, export);
                SaveMeasurementsDateTime(dbmeasurements, measurements);
            }
            sw.Stop();

            return dbmeasurements;
        }

        /// <summary>
        /// For each row, this finds the measurement with the same sample and sequence number. Rows
        /// with no matching measurement are skipped. An existing position row is reused, or a new
        /// one is added. A null start position or reference point leaves those columns untouched.
        /// One SavePendingChanges at the end commits every change, including the new measurement
        /// rows.
        /// </summary>
        void SaveMeasurementPositions(List<MEAS_Measurements> dbmeasurements, List<IMeasurement> measurements)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction("SaveMeasurementPositions"));

            if ((dbmeasurements == null) || (dbmeasurements.Count == 0))
                return;
            if ((measurements == null) || (measurements.Count == 0))
                return;

            lock (syncObject)
            {
                foreach (MEAS_Measurements dbmeasurement in dbmeasurements)
                {
                    IMeasurement measurement = measurements.Find(m => m.SampleNr == dbmeasurement.MEAS_SampleNr && m.SequenceNr == dbmeasurement.MEAS_MeasurementNr);
                    if (measurement != null)
                    {
                        MRPO_MeasurementPositions dbposition = _dataContext.MRPO_MeasurementPositions.Where(mpos => mpos.MRPO_SampleNr == dbmeasurement.MEAS_SampleNr && mpos.MRPO_MeasurementNr == dbmeasurement.MEAS_MeasurementNr).FirstOrDefault();
                        if (dbposition == null)
                        {
                            dbposition = new MRPO_MeasurementPositions() { MRPO_SampleNr = dbmeasurement.MEAS_SampleNr, MRPO_MeasurementNr = dbmeasurement.MEAS_MeasurementNr };
                            _dataContext.AddObject("MRPO_MeasurementPositions", dbposition);
                        }

                        Position position = (measurement as IMeasurementRequiringBondTester).StartPosition;
                        if (position != null)
                        {
                            dbposition.MRPO_X = position.x;
                            dbposition.MRPO_Y = position.y;
                            dbposition.MRPO_Z = position.z;
                            dbposition.MRPO_P = position.p;
                        }
                        // The S-prefixed columns hold the tester's reference point, which is read
                        // back into the reI outputs of TryGetMeasurementPosition.
                        Position referencePointPosition = (measurement as IMeasurementRequiringBondTester).Tester?.ReferencePoint;
                        if (referencePointPosition != null)
                        {
                            dbposition.MRPO_SX = referencePointPosition.x;
                            dbposition.MRPO_SY = referencePointPosition.y;
                            dbposition.MRPO_SZ = referencePointPosition.z;
                            dbposition.MRPO_SP = referencePointPosition.p;
                        }
                    }
                }

                SavePendingChanges();
            }
        }


        /// <summary>
        /// For every result definition of the measurement's method, the stored MRES row is brought
        /// in line with the measured results. A row with no matching result is deleted, an existing
        /// row is updated, and a missing row is created. All changes are committed by one
        /// SavePendingChanges at the end.
        /// </summary>
        void SaveMeasurementsResults(List<MEAS_Measurements> dbmeasurements, List<IMeasurement> measurements, double corr, bool export)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction("SaveMeasurementsResults"));

            if ((dbmeasurements == null) || (dbmeasurements.Count == 0))
                return;
            if ((measurements == null) || (measurements.Count == 0))
                return;

            lock (syncObject)
            {
                foreach (MEAS_Measurements dbmeasurement in dbmeasurements)
                {
                    IMeasurement measurement = measurements.Find(m => m.SampleNr == dbmeasurement.MEAS_SampleNr && m.SequenceNr == dbmeasurement.MEAS_MeasurementNr);
                    if (measurement != null)
                    {
                        List<TestResultDefinition> testResultDefinitions = (measurement as IMeasurementRequiringBondTester).Method.TestResultDefinitions;
                        List<ITestResult> testResults = measurement.TestResults;
                        var warnings = (measurement as IMeasurementRequiringBondTester).Method.SPCWarnings;
                        if ((testResults != null) && (testResultDefinitions != null))
                        {
                            List<ISPCMeasurementResult> spcResults = new List<ISPCMeasurementResult>();
                            foreach (var definition in testResultDefinitions)
                            {
                                if (definition != null)
                                {
                                    TestResultType testResultType = definition.TestResultType;
                                    // The result type cast to a byte is the MRES_ResultNr key that
                                    // rows are looked up and created with.
                                    byte testResultTypeAsByte = (byte)testResultType;

                                    var dbresult = GetMeasurementResult(dbmeasurement.MEAS_SampleNr, dbmeasurement.MEAS_MeasurementNr, testResultTypeAsByte);

                                    // If several results share a type, only the first one found is
                                    // stored.
                                    ITestResult testResult = testResults.Find(t => t.TestResultType == definition.TestResultType);
                                    if (testResult == null)
                                    {
                                        //Result not measured, should not be there, so delete
                                        if (dbresult != null)
                                        {
                                            _dataContext.DeleteObject(dbresult);
                                        }
                                    }
                                    else
                                    {
                                        bool pending = false;
                                        if (dbresult == null)
                                        {
                                            pending = true;
                                            dbresult = new MRES_MeasurementResults();
                                            dbresult.MRES_SampleNr = dbmeasurement.MEAS_SampleNr;
                                            dbresult.MRES_MeasurementNr = dbmeasurement.MEAS_MeasurementNr;
                                            dbresult.MRES_ResultNr = (byte)definition.TestResultType;
                                            // Correlation is set only when a row is created, so an
                                            // existing row keeps its earlier factor. Types that do
                                            // not support a correlation factor always get 1, which
                                            // GetCorrelationFactor relies on when it skips them.
                                            if (TestResultTypeClass.TestTypeSupportsCorrelationFactor(testResultType))
                                            {
                                                dbresult.MRES_Correlation = corr;
                                            }
                                            else
                                            {
                                                dbresult.MRES_Correlation = 1d;
                                            }
                                        }
                                        // Limits are reset to open defaults on every save:
                                        // double.MinValue and double.MaxValue for specification
                                        // and fail limits, and null for control limits. Only
                                        // finite SPC parameters replace them. Example: an LSL of
                                        // negative infinity stays double.MinValue, while a USL of
                                        // 5 is stored as 5.
                                        dbresult.MRES_LSL = double.MinValue;
                                        dbresult.MRES_USL = double.MaxValue;
                                        dbresult.MRES_LFL = double.MinValue;
                                        dbresult.MRES_UFL = double.MaxValue;
                                        dbresult.MRES_LCL = null;
                                        dbresult.MRES_UCL = null;

                                        SPCParameters parameters = definition.SPCParameters;
                                        if (parameters != null)
                                        {
                                            if (!double.IsInfinity(parameters.LSL))
                                            {
                                                dbresult.MRES_LSL = parameters.LSL;
                                            }
                                            if (!double.IsInfinity(parameters.USL))
                                            {
                                                dbresult.MRES_USL = parameters.USL;
                                            }
                                            if (!double.IsInfinity(parameters.LCL))
                                            {
                                                dbresult.MRES_LCL = parameters.LCL;
                                            }
                                            if (!double.IsInfinity(parameters.UCL))
                                            {
                                                dbresult.MRES_UCL = parameters.UCL;
                                            }
                                        }
                                        // The export flag is stored inverted: export true saves
                                        // MRES_Export as false.
                                        dbresult.MRES_Export = !export;

                                        if (warnings != null)
                                        {
                                            // Fail limits come only from the method's SPC
                                            // warnings; without a warning limit for this type, the
                                            // open default stays in place.
                                            double? fail = warnings.GetLowerFailLimit(definition.TestResultType);
                                            if (fail != null)
                                            {
                                                dbresult.MRES_LFL = (double)fail;
                                            }

                                            fail = warnings.GetUpperFailLimit(definition.TestResultType);
                                            if (fail != null)
                                            {
                                                dbresult.MRES_UFL = (double)fail;
                                            }
                                        }
                                        dbresult.MRES_SensorHistoryNr = dbmeasurement.MEAS_SensorHistoryNr;
                                        dbresult.MRES_Result = testResult.Value;

                                        // A new row is added to the context only after all its
                                        // fields are filled; an existing row is already tracked,
                                        // so its changes are picked up directly.
                                        if (pending)
                                        {
                                            _dataContext.AddObject("MRES_MeasurementResults", dbresult);
                                        }
                                        // The list holds the created and updated rows but not the
                                        // deleted ones, and it is handed to the measurement row
                                        // through SetSPCResults.
                                        spcResults.Add(dbresult);
                                    }
                                }
                            }
                            dbmeasurement.SetSPCResults(spcResults);
                        }
                    }
                }

                SavePendingChanges();
            }
        }


        /// <summary>
        /// StartTime and EndTime are each shifted by their own Offset before storing. For example,
        /// 10:00 with offset +02:00 is passed as 12:00. The stored date and time values are then
        /// read back and copied onto the in-memory row, so it matches what the store holds. This
        /// method makes no SavePendingChanges call of its own.
        /// </summary>
        void SaveMeasurementsDateTime(List<MEAS_Measurements> dbmeasurements, List<IMeasurement> measurements)
        {
            if (tsDatabaseActivity?.TraceVerbose == true) LogSend(Utils45.GetNameOfCallingFunction("SaveMeasurementsDateTime"));

            if ((dbmeasurements == null) || (dbmeasurements.Count == 0))
                return;
            if ((measurements == null) || (measurements.Count == 0))
                return;

            lock (syncObject)
            {
                foreach (MEAS_Measurements dbmeasurement in dbmeasurements)
                {
                    IMeasurement measurement = measurements.Find(m => m.SampleNr == dbmeasurement.MEAS_SampleNr && m.SequenceNr == dbmeasurement.MEAS_MeasurementNr);
                    if (measurement != null)
                    {
                        _dataContext.StoreMeasurementDateTimes(dbmeasurement.MEAS_SampleNr, dbmeasurement.MEAS_MeasurementNr, measurement.StartTime + measurement.StartTime.Offset, measurement.EndTime + measurement.EndTime.Offset);

                        // Get back the stored date time
                        int? startDate, startTime, endDate, endTime;
                        TryGetDatesandTimesfromSampleNrMeasurementNr(dbmeasurement.MEAS_SampleNr, dbmeasurement.MEAS_MeasurementNr, out startDate, out startTime, out endDate, out endTime);
                        dbmeasurement.MEAS_StartDate = startDate;
                        dbmeasurement.MEAS_StartTime = startTime;
                        dbmeasurement.MEAS_EndDate = endDate;
                        dbmeasurement.MEAS_EndTime = endTime;
                    }
                }
            }
        }

        /// <summary>
        /// Runs MeasurementsSave and returns the created rows as a list of ISPCMeasurement.
        /// </summary>
        public IList<ISPCMeasurement> SPCMeasurementsSave(List<IMeasurement> measurements, byte? percentage, bool grr, double corr, bool export, int? automationnr, int? positionnr, string matrixLocationsIdentifier = null)
        {
            return MeasurementsSave(measurements, percentage, grr, corr, export, automationnr, positionnr, matrixLocationsIdentifier).ToList<ISPCMeasurement>();
        }


        /// <summary>
        /// Starts at 1 and, for each result whose type supports a correlation factor, takes that
        /// row's correlation, so the last such row in list order wins. Example: a measurement with
        /// no supporting result types returns 1.
        /// </summary>
        public double GetCorrelationFactor(MEAS_Measurements meas)
        {
            if (tsDatabaseActivity?.TraceVerbose== true) LogSend(Utils45.GetNameOfCallingFunction("GetCorrelationFactor"));

            lock (syncObject)
            {
                double retval = 1d;
                List<MRES_MeasurementResults> results = GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
                if ((results != null) && (results.Count() > 0))
                {
                    foreach (MRES_MeasurementResults result in results)
                    {
                        if (TestResultTypeClass.TestTypeSupportsCorrelationFactor((TestResultType)result.MRES_ResultNr))
                        {
                            retval = result.MRES_Correlation;
                        }
                    }
                }

                return retval;
            }
        }

        /// <summary>
        /// Any ISPCMeasurement that is not a MEAS_Measurements gets the neutral factor 1.
        /// </summary>
        public double GetSPCCorrelationFactor(ISPCMeasurement spcMeasurement)
        {
            MEAS_Measurements measurement = spcMeasurement as MEAS_Measurements;
            if (measurement != null)
            {
                return GetCorrelationFactor(measurement);
            }
            return 1d;
        }
    }
}
