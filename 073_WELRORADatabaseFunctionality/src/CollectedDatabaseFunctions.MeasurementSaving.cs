/*
 * Reads, saves and deletes measurement records through the shared entity data context
 * `_dataContext`, locking on `syncObject` around each database access. Saving starts in
 * SPCMeasurementSave and goes to MeasurementsSave. That method takes the sample and the tester,
 * method, sensor and user history numbers from the first measurement of the batch and adds one
 * MEAS_Measurements row per measurement. It also writes each measurement's details to a file, then
 * calls SaveMeasurementPositions, SaveMeasurementsResults and SaveMeasurementsDateTime in that
 * order. Deleting removes the measurement file and pictures first, then the results, the
 * measurement and possibly a sample left empty. UpdateSPCMeasurementResults attaches untracked
 * results and commits them in one save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.Autograding;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel;
using WELRORA.UtilsManaged;
using Position = WELRORA.MoveApi.Position;
using static WELRORA.UtilsManaged45.Utils45;

namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// Database interface functions.
    /// Also functions to deal with XML files that are located outside the database
    /// </summary>
    public partial class CollectedDatabaseFunctions : ITesterRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the measurements of a sample. When maxrecords is given, only the latest ones are returned.
        /// </summary>
        /// <param name="samplenr"></param> <param name="maxrecords"></param>
        /// <returns></returns>
        public List<MEAS_Measurements> GetMeasurementsForSampleNr(
            int samplenr, int? maxrecords)
        {
            // Tracing happens only when the switch exists and is verbose; a null
            // tsDatabaseActivity makes the comparison false, so nothing is logged.
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(GetNameOfCallingFunction());
            // The lock serializes use of `_dataContext`, which every database method in this class
            // shares; an entity ObjectContext is not thread-safe.
            lock (this.syncObject)
            {
                // Without a limit, every measurement of the sample is returned, with no ordering
                // applied to the query.
                if (!maxrecords.HasValue)
                    return _dataContext.MEAS_Measurements
                               .Where(meas => meas.MEAS_SampleNr == samplenr)
                               .ToList();
                // All rows share one sample number, so the descending sort effectively picks the
                // highest measurement numbers and the second sort puts them back in ascending
                // order. Example: measurements 1 to 10 and maxrecords 3 take 10, 9, 8 and return
                // 8, 9, 10; maxrecords 0 returns an empty list.
                return _dataContext.MEAS_Measurements
                               .Where(meas => meas.MEAS_SampleNr == samplenr)
                               .OrderByDescending(meas => meas.MEAS_SampleNr).ThenByDescending(meas => meas.MEAS_MeasurementNr).Take(maxrecords.Value).OrderBy(m => m.MEAS_SampleNr).ThenBy(m => m.MEAS_MeasurementNr).
                               ToList();
            }
        }

        /// <summary>
        /// Returns (sample number, measurement number) pairs for one automation number and one run,
        /// stored as MEAS_AutomationPositionNr, keeping only rows whose designation passes the text
        /// filter.
        /// </summary>
        public List<(int, int)> GetMeasurementsForAutomation(
            int automationNr, int runNr,
            string filter,
            bool filterWithExactMatch,
            bool filterDesignation)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // Only the automation and position filter runs in the database; the text filter is
                // applied in memory while the loop enumerates the fetched rows.
                var measurements = _dataContext.MEAS_Measurements.Where(meas => meas.MEAS_AutomationNr == automationNr && meas.MEAS_AutomationPositionNr == runNr);
                List<(int, int)> result = new List<(int, int)>();
                foreach (var m in measurements)
                {
                    // Three cases: an exact match with filterDesignation compares
                    // DesignationFromDesignation, an exact match without it compares
                    // ModuleFromDesignation, and otherwise MEAS_AutomationDesignation must contain
                    // the filter (ordinal, case-sensitive). Example: a non-exact empty filter
                    // matches every row, because any string contains "".
                    if ((filterWithExactMatch && filterDesignation && m.DesignationFromDesignation == filter) || (filterWithExactMatch && !filterDesignation && m.ModuleFromDesignation == filter) || (!filterWithExactMatch && m.MEAS_AutomationDesignation.Contains(filter)))
                        result.Add((m.MEAS_SampleNr, m.MEAS_MeasurementNr));
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the SPCMeasurements for a given SampleNr.
        /// </summary>
        /// <param name="samplenr"></param>
        /// <param name="maxrecords">Max amount of measurements to return, null for all</param>
        /// <returns></returns>
        public IList<ISPCMeasurement> GetSPCMeasurementsForSampleNr(int samplenr, int? maxrecords)
        {
            // GetMeasurementsForSampleNr takes the lock itself. Cast relies on MEAS_Measurements
            // implementing ISPCMeasurement.
            var lst = GetMeasurementsForSampleNr(samplenr, maxrecords).Cast<ISPCMeasurement>().ToList();
            // Sometimes we end up with measurements for which we do not know the measurement results.
            // Especially, if we are dealing with the first measurement done after a (re-)connect
            var ncmlst = lst?.Where(m => m.SPCMeasurementResults == null ||
                                         m.SPCMeasurementResults.Count == 0)?.ToList();
            // Only measurements with a null or empty result collection are refilled; those with
            // results keep them unchanged.
            if (ncmlst != null && ncmlst.Count > 0)
            { // Overwrite SPCMeasurementResults
                foreach (var lstncmeas in ncmlst)
                {
                    // Results are read back from the database by sample and measurement number and
                    // appended to the measurement's own collection.
                    foreach (MRES_MeasurementResults meas in GetMeasurementResults(lstncmeas.SampleNr, lstncmeas.MeasurementNr))
                    {
                        lstncmeas.SPCMeasurementResults.Add(meas);
                    }
                    // SetSPCResults is called with false after this refill, whereas
                    // UpdateSPCMeasurementResults calls it with true.
                    lstncmeas.SetSPCResults(false);
                }
            }
            // A new list is returned, so the caller does not hold the list built above.
            return lst.ToList();
        }

        /// <summary>
        /// Deletes the measurement file, its pictures and the measurement with its results.
        /// If another sample than the current one is left without measurements, that sample is deleted from the database altogether.
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="currentsample"></param>
        public void DeleteMeasurement(MEAS_Measurements measurement, bool currentsample)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(GetNameOfCallingFunction());
            try
            {
                // The file name comes from ResultsDir and the two numbers. When no uncompressed
                // file exists, the same name with ".gz" appended is tried, because measurement
                // files may have been saved compressed.
                string measurementPath = BaseMeasurement.SuggestPathNameMeasurement(_databaseFunctionalityParameters.ResultsDir, measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr);
                if (!File.Exists(measurementPath))
                    measurementPath += ".gz";
                if (File.Exists(measurementPath))
                {
                    // The attributes are reset to Normal before deleting, because File.Delete
                    // fails on a read-only file.
                    if ((File.GetAttributes(measurementPath) & FileAttributes.Normal) !=
                        FileAttributes.Normal) File.SetAttributes(measurementPath, FileAttributes.Normal);
                    File.Delete(measurementPath);
                }
                // Pictures are found in PictureDir by the measurement's own search pattern.
                FileInfo[] pictures = new DirectoryInfo(SPCModel.SPCModel.GetApplicationDirectories().PictureDir).GetFiles(measurement.MeasurementPicturePattern);
                if (!Utils.IsNullOrEmpty(pictures))
                {
                    foreach (var pictureInfo in pictures)
                    {
                        pictureInfo.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                // File and picture errors are reported without rethrowing, so the database
                // deletion below still runs.
                Utils.HandleException(ex, false);
            }

            lock (this.syncObject)
            {
                try
                {
                    // A null sample (unknown number) skips the empty-sample cleanup further down.
                    SAMP_Samples sample = TryGetSampleFromNr(measurement.MEAS_SampleNr); // Get this *prior to* deleting
                                                                                         // The results can be deleted...
                    foreach (MRES_MeasurementResults result in GetMeasurementResults(measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr))
                    {
                        // The results are deleted and committed in one save, and the measurement
                        // is deleted and committed in a second save after that.
                        _dataContext.DeleteObject(result);
                    }
                    SavePendingChanges();
                    _dataContext.DeleteObject(measurement);
                    SavePendingChanges();
                    // Only a sample other than the current one is removed when it is left empty;
                    // the current sample stays even with no measurements.
                    if (!currentsample && sample != null)
                    {
                        // We are not in the current sample...
                        var remaining = _dataContext.MEAS_Measurements.OrderByDescending(meas => meas.MEAS_MeasurementNr).Where(meas => meas.MEAS_SampleNr == (Int32)sample.SAMP_SampNr);
                        // Count() runs a separate database query after the two saves, so the
                        // measurement just deleted is no longer counted.
                        if (remaining != null && remaining.Count() == 0)
                        {
                            _dataContext.DeleteObject(sample);
                            SavePendingChanges();
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    // Database errors are reported without rethrowing; saves that already
                    // succeeded, such as the deleted results, remain committed.
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Maybe we should put SPCMeasurements in a different assembly since we are probably going to
        /// have multiple dll's with different types of this so it makes no sense to put it in the SPCDatabase dll.
        /// </summary>
        /// <param name="spcMeasurement"></param>
        /// <param name="currentsample"></param>
        public void DeleteSPCMeasurement(ISPCMeasurement spcMeasurement, bool currentsample)
        {
            // Only MEAS_Measurements instances can be deleted; any other ISPCMeasurement
            // implementation is ignored without error.
            var meas = spcMeasurement as MEAS_Measurements;
            if (meas != null)
                DeleteMeasurement(meas, currentsample);
        }

        /// <summary>
        /// The target path is always built from ResultsDir with the given sample and measurement
        /// numbers, and compression follows CompressMeasurementFiles.
        /// </summary>
        public void MeasurementSaveDetails(IMeasurement measurement, string directory, Int32 sampleNr, Int32 measurementNr)
        {
            sMeasurementSaveDetails(BaseMeasurement.SuggestPathNameMeasurement(_databaseFunctionalityParameters.ResultsDir, sampleNr, measurementNr), measurement, sampleNr, measurementNr, _databaseFunctionalityParameters.CompressMeasurementFiles);
        }

        /// <summary>
        /// Writes the measurement details to the given file, optionally compressed.
        /// </summary>
        /// <param name="pathName"></param>
        /// <param name="measurement"></param>
        /// <param name="sampleNr"></param>
        /// <param name="measurementNr"></param>
        /// <param name="shouldCompressMeasurementFiles"></param>
        private static void sMeasurementSaveDetails(
            string pathName,
            IMeasurement measurement, Int32 sampleNr, Int32 measurementNr, bool shouldCompressMeasurementFiles)
        {
            // The caller's measurement object is changed in place, so its sample and sequence
            // numbers match the numbers the file name was built from.
            if (measurement.SampleNr != sampleNr) measurement.SampleNr = sampleNr;
            if (measurement.SequenceNr != measurementNr) measurement.SequenceNr = measurementNr;
            XmlUtils.XmlWriteWithTypeInfoFile(pathName, "Measurement", measurement as IXmlSerializable, shouldCompressMeasurementFiles);
        }

        /// <summary>
        /// Reads the stored start position (x, y, z, p) and the tester reference point (the MRPO_S
        /// columns) that SaveMeasurementPositions wrote for a measurement.
        /// </summary>
        private void TryGetMeasurementPosition(
            MEAS_Measurements measurement,
            out double? x, out double? y, out double? z, out double? p,
            out double? reIx, out double? reIy, out double? reIz, out double? reIp)
        {
            // All outputs start as null, which is also the result when no position row exists.
            x = y = z = p = reIx = reIy = reIz = reIp = null;
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(GetNameOfCallingFunction());
            lock (this.syncObject)
            {
                // Only the first matching row is used.
                var position = _dataContext.MRPO_MeasurementPositions.Where(mpos => mpos.MRPO_SampleNr == measurement.MEAS_SampleNr && mpos.MRPO_MeasurementNr == measurement.MEAS_MeasurementNr).FirstOrDefault();
                if (position != null)
                {
                    x = position.MRPO_X; y = position.MRPO_Y; z = position.MRPO_Z; p = position.MRPO_P;
                    reIx = position.MRPO_SX; reIy = position.MRPO_SY; reIz = position.MRPO_SZ; reIp = position.MRPO_SP;
                }
            }
        }
        
        /// <summary>
        /// Saves a single measurement. When 'null' is returned, we had no result with the given parameters.
        /// </summary>
        public ISPCMeasurement SPCMeasurementSave(IMeasurement measurement, byte? percentage, bool grr, double corr, bool export, int? automationnr, int? positionnr, string matrixLocationsIdentifier = null)
        {
            // MeasurementsSave returns null only for a null or empty list, which cannot happen
            // here. A null result therefore comes from FirstOrDefault on the empty list returned
            // when the sample number is unknown.
            var measdb = MeasurementsSave(new List<IMeasurement> { measurement }, percentage, grr, corr, export, automationnr, positionnr, matrixLocationsIdentifier);
            if (measdb == null) return null;
            return measdb.FirstOrDefault();
        }
        
        private List<MEAS_Measurements> MeasurementsSave(List<IMeasurement> measurements, byte? percentage,bool grr, double correlation, bool export, int? automationNr, int? positionNr, string matrixLocationsIdentifier = null)
        {
            // Null or empty input returns null, while an unknown sample returns an empty list;
            // callers see these as two different outcomes.
            if (measurements == null || measurements.Count == 0)
                return null;

            var lst = new List<MEAS_Measurements>();
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(GetNameOfCallingFunction());
            Stopwatch sw = new Stopwatch(); sw.Start();           
            
            lock (this.syncObject)
            {
                // The sample and every history number below are taken from the first measurement
                // only, and every row gets this sample's number, so the batch is treated as one
                // sample, tester, sensor and user.
                var measurement = measurements.FirstOrDefault();
                var sampledb = TryGetSampleFromNr(measurement.SampleNr);
                if (sampledb == null)
                {
                    
                    return lst;
                }

                // The tester is null when the measurement is not an
                // IMeasurementRequiringBondTester or carries no tester.
                ITester tester = (measurement as IMeasurementRequiringBondTester)?.Tester;
                // When the tester is not known, fall back to the latest tester history number.
                Int32 testerhistory = TesterGetHistoryNumber(tester?.SerialNumber);
                // A history number of 0 is treated as "tester unknown" and replaced by the latest
                // tester history number.
                if (testerhistory == 0) testerhistory = GetLatestTesterHistoryNumber();

                // Renamed 'method', which is required, from 'script' such that we always have a method because of the database files has NULL = 0 constraint on this field
                Int32 methodhistory = MethodGetHistoryNumber((measurement as IMeasurementRequiringBondTester).Method);

                // The sensor is chosen in this order: the measurement's own sensor assembly, then
                // the tester's active assembly, then the sample's stored sensor history, then the
                // latest sensor history.
                Int32? sensorhistory = null;	// Optional field so we can let it ride along as NULL. In case of the clean sensor, this will be 0
                ISensorAssembly sensorAssemblyOfTest = null;
                if ((measurement as IMeasurementRequiringBondTester).SensorAssembly != null)
                {
                    sensorAssemblyOfTest = (measurement as IMeasurementRequiringBondTester).SensorAssembly;
                    sensorhistory = SensorGetHistoryNumber((measurement as IMeasurementRequiringBondTester).SensorAssembly);
                }
                else if (tester?.CurrentlyActiveSensorAssembly != null)
                {
                    sensorAssemblyOfTest = tester.CurrentlyActiveSensorAssembly;
                    sensorhistory = SensorGetHistoryNumber(tester.CurrentlyActiveSensorAssembly);
                }
                else
                {
                    // Presumable we *DID* do a test with a smartcard before?
                    if (sampledb.SAMP_SensorHistoryNr.HasValue) sensorhistory = sampledb.SAMP_SensorHistoryNr;
                    else sensorhistory = GetLatestSensorHistoryNr();
                }
                // We need the user for clean samples too!
                var userhistory = 0;
                // The measurement's own user takes precedence; otherwise the current user from the
                // parameters is recorded.
                if (measurement.User != null) userhistory = UserGetHistoryNumber(measurement.User);
                else userhistory = UserGetHistoryNumber(_databaseFunctionalityParameters.CurrentUser);

                int? toolCounter = null;
                // The tool counter is set only for a valid sensor assembly with known sensor info.
                // It starts at NrOfTests minus the batch size and is pre-incremented for each row.
                // Example: NrOfTests 50 and 3 measurements start at 47 and store 48, 49 and 50.
                if (sensorAssemblyOfTest != null && sensorAssemblyOfTest.IsValid())
                {
                    var sensorInfo = _machineParameters.GetSensorSpecificInfo(sensorAssemblyOfTest.GetSensorSerialNumber());
                    if (sensorInfo != null)
                    {
                        toolCounter = sensorInfo.NrOfTests - measurements.Count;
                    }
                }

                foreach (IMeasurement meas in measurements)
                {
                    var measdb = new MEAS_Measurements();
                    // The database sample number comes from the sample found above, not from each
                    // measurement.
                    measdb.MEAS_SampleNr = (Int32)sampledb.SAMP_SampNr;
                    measdb.MEAS_MeasurementNr = meas.SequenceNr;
                    // Added designation
                    measdb.MEAS_AutomationDesignation = meas.AutomationDesignation;
                    // Also remark
                    measdb.MEAS_Remark = meas.Remark;
                    measdb.MEAS_Percentage = percentage;
                    // The result code index is always stored as null at this point.
                    measdb.MEAS_ResultcodeIndex = null;

                    measdb.MEAS_TestTime = meas.TestTimeInSeconds;

                    measdb.MEAS_AutomationNr = automationNr;
                    measdb.MEAS_AutomationPositionNr = positionNr;
                    measdb.MEAS_TesterHistoryNr = testerhistory;		// testers.
                    measdb.MEAS_SensorHistoryNr = sensorhistory;		// *Can* be NULL, although we make sure it is not (see comment above)
                    measdb.MEAS_MatrixLocationsIdentifier = matrixLocationsIdentifier;
                    // A measurement carrying an exception is stored as disabled, and the exception
                    // message replaces its remark.
                    measdb.MEAS_Disabled = (meas.Ex != null);
                    if (meas.Ex != null)
                        measdb.MEAS_Remark = meas.Ex.Message;

                    // With no sensor info, every row gets a null tool counter.
                    if (toolCounter != null)
                        measdb.MEAS_ToolCounter = ++(toolCounter);
                    else
                        measdb.MEAS_ToolCounter = null;

                    // For grr saves the method history is stored as null and the value resolved
                    // above is discarded.
                    if (grr) //We don't want to save a metodehistoricalnr if it s a verification test
                        measdb.MEAS_MethodHistoryNr = null;
                    else
                        measdb.MEAS_MethodHistoryNr = methodhistory;
                    measdb.MEAS_UserHistoryNr = userhistory;			// users
                    // The row is only added to the context here; it is committed by the save in
                    // SaveMeasurementPositions.
                    _dataContext.AddObject("MEAS_Measurements", measdb);
                    lst.Add(measdb);
                    // The file name uses the measurement's own sample and sequence numbers, while
                    // the row uses the looked-up sample's number.
                    MeasurementSaveDetails(meas, _databaseFunctionalityParameters.ResultsDir, meas.SampleNr, meas.SequenceNr);
                }
                // The helpers run inside the same lock and in this order, after all rows have been
                // added and all files written.
                SaveMeasurementPositions(lst, measurements);			// measurementpositions
                SaveMeasurementsResults(lst, measurements, correlation, export);				// measurementresults
                SaveMeasurementsDateTime(lst, measurements);
            }	// lock
            sw.Stop();
            return lst;
        }

        /// <summary>
        /// Stores the start position and the tester reference point of each saved measurement.
        /// </summary>
        private void SaveMeasurementPositions(List<MEAS_Measurements> dbmeasurements, List<IMeasurement> measurements)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(GetNameOfCallingFunction());

            // An empty list on either side saves nothing.
            if (dbmeasurements == null || dbmeasurements.Count == 0) return;

            if (measurements == null || measurements.Count == 0) return;

            lock (this.syncObject)
            {
                foreach (var dbmeasurement in dbmeasurements)
                {
                    // Each row is paired with its source measurement by sample and sequence
                    // number; a row with no match gets no position.
                    var measurement = measurements.Find(m => m.SampleNr == dbmeasurement.MEAS_SampleNr && m.SequenceNr == dbmeasurement.MEAS_MeasurementNr);
                    if (measurement != null)
                    {
                        // An existing position row is updated instead of adding a second row for
                        // the same measurement.
                        var meas = _dataContext.MRPO_MeasurementPositions.Where(mpos => mpos.MRPO_SampleNr == dbmeasurement.MEAS_SampleNr && mpos.MRPO_MeasurementNr == dbmeasurement.MEAS_MeasurementNr).FirstOrDefault();
                        if (meas == null)
                        {
                            meas = new MRPO_MeasurementPositions();
                            meas.MRPO_SampleNr = dbmeasurement.MEAS_SampleNr;
                            meas.MRPO_MeasurementNr = dbmeasurement.MEAS_MeasurementNr;
                            _dataContext.AddObject("MRPO_MeasurementPositions", meas);
                        }
                        // This cast assumes the measurement is an IMeasurementRequiringBondTester.
                        Position pos = (measurement as IMeasurementRequiringBondTester).StartPosition;
                        // With no start position, the X to P columns keep whatever the row already
                        // held.
                        if (pos != null)
                        {
                            meas.MRPO_X = pos.x;
                            meas.MRPO_Y = pos.y;
                            meas.MRPO_Z = pos.z;
                            meas.MRPO_P = pos.p;
                        }
                        // The tester's reference point goes into the S columns and is skipped when
                        // either the tester or the point is null.
                        Position sensorPos = (measurement as IMeasurementRequiringBondTester).Tester?.ReferencePoint;
                        if (sensorPos != null)
                        {
                            meas.MRPO_SX = sensorPos.x;
                            meas.MRPO_SY = sensorPos.y;
                            meas.MRPO_SZ = sensorPos.z;
                            meas.MRPO_SP = sensorPos.p;
                        }
                    }        
                }
                // A single save after the loop commits the positions of the whole batch.
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Performing the save in one commit because this is quicker then doing serial qeueries/commitcs per entry.
        /// </summary>
        /// <param name="spcmeasurements"></param>
        public void UpdateSPCMeasurementResults(IList<ISPCMeasurement> spcmeasurements)
        {
            // A null list returns at once; an empty list takes the lock and saves nothing.
            if (spcmeasurements == null) return;
            if (tsDatabaseActivity?.TraceVerbose == true)
                LogSend(GetNameOfCallingFunction());

            lock (this.syncObject)
            {
                bool anychanged = false;
                foreach (var meas in spcmeasurements)
                {
                    var spcresults = new List<ISPCMeasurementResult>();
                    var results = meas.SPCMeasurementResults;
                    if (results != null && results.Count > 0)
                    {
                        foreach (ISPCMeasurementResult spcresult in results)
                        {
                            try
                            {
                                // GetObjectStateEntry throws when the object is not tracked by the
                                // context, so the catch block is the path for untracked results.
                                var entry = _dataContext.ObjectStateManager.GetObjectStateEntry(spcresult);
                                spcresults.Add(spcresult);
                            }
                            catch (Exception ex)
                            {
                                // The untracked case is expected, so it is reported as an expected
                                // exception.
                                Utils.HandleExpectedException(ex, false, false);		// else we spam.
                                try
                                {
                                    // An untracked MRES_MeasurementResults is attached as it is;
                                    // any other implementation is copied field by field into a new
                                    // MRES row.
                                    if (spcresult is MRES_MeasurementResults)
                                    {
                                        _dataContext.AddObject("MRES_MeasurementResults", spcresult);
                                        spcresults.Add(spcresult);
                                    }
                                    else
                                    {
                                        var result = new MRES_MeasurementResults();
                                        result.MRES_SampleNr = spcresult.SampleNr;
                                        result.MRES_MeasurementNr = spcresult.MeasurementNr;
                                        result.MRES_Result = spcresult.Result;
                                        result.MRES_ResultNr = spcresult.ResultNr;
                                        result.MRES_MeasurementNr = spcresult.MeasurementNr;
                                        result.MRES_Correlation = spcresult.Correlation;
                                        result.MRES_Export = spcresult.Export;
                                        result.MRES_LFL = spcresult.LFL;
                                        result.MRES_UFL = spcresult.UFL;
                                        result.MRES_LSL = spcresult.LSL;
                                        result.MRES_USL = spcresult.USL;
                                        _dataContext.AddObject("MRES_MeasurementResults", result);
                                        spcresults.Add(result);
                                    }
                                    // Only additions set this flag. Tracked results that were
                                    // merely changed do not trigger the save below unless some
                                    // result was also added.
                                    anychanged = true;
                                }
                                catch (Exception ex1)
                                {
                                    // A result that fails to be added is reported and left out of
                                    // the list passed to SetSPCResults.
                                    Utils.HandleException(ex1, false);
                                }
                            }
                        }
                    }
                    // Only the tracked, newly attached and newly copied results end up in the list
                    // handed to SetSPCResults.
                    meas.SetSPCResults(spcresults);
                    // SetSPCResults(true) is called after the results list has been replaced.
                    meas.SetSPCResults(true);
                }
                // Every addition across all measurements is committed in one save, and only if at
                // least one was made.
                if (anychanged)
                    SavePendingChanges();
            }
        }
    }
}
