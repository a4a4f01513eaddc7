/*
 * Manages the links between forms and fields, turns barcode parsers into bytes and back, loads
 * measurement detail files from disk, and queries or copies measurement rows. Every database
 * access goes through the shared _dataContext inside lock (syncObject). Because C# locks can be
 * re-entered by the same thread, methods such as CopyFormFieldsFromTo can call InsertFormField
 * while already holding the lock. Measurement rows come from the database, while their detailed
 * results are read from XML files whose paths are built from the sample and measurement numbers.
 * Most methods first log their own name when verbose database tracing is switched on.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.Autograding;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DatabaseFunctionality
{
    public partial class CollectedDatabaseFunctions : ITesterRepository
    {
        #region High Level Functions

        private int GetLatestLinenrForFormFieldNr(int formnr)
        {
            // The null-conditional check makes logging optional: with no trace switch, or with
            // verbose tracing off, nothing is logged.
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetLatestLinenrForFormFieldNr));
                LogSend(msg);
            }

            lock (syncObject)
            {
                var linenrs = _dataContext.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == formnr).Select(ffld => ffld.FFLD_LineNr);
                if (linenrs == null || linenrs.Count() == 0)
                {
                    return 0;
                }

                return linenrs.Max();
            }
        }

        /// <summary>
        /// Adds a field to the end of a form and saves it at once. It returns null, and adds
        /// nothing, when CheckIfFormFieldExists reports that the pair already exists.
        /// </summary>
        public FFLD_FormFields InsertFormField(int formnr, int fieldnr, bool filter)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(InsertFormField));
                LogSend(msg);
            }

            // The existence check and the line number lookup each take the lock on their own,
            // before the insert takes it again.
            if (CheckIfFormFieldExists(formnr, fieldnr))
            {
                return null;
            }
            var newFormField = new FFLD_FormFields
            {
                FFLD_FormNr = formnr,
                FFLD_FieldNr = fieldnr,
                FFLD_LineNr = GetLatestLinenrForFormFieldNr(formnr) + 1,
                FFLD_Filter = filter
            };
            lock (syncObject)
            {
                _dataContext.AddObject(nameof(FFLD_FormFields), newFormField);
                SavePendingChanges();
            }
            return newFormField;
        }

        /// <summary>
        /// Returns the form's link rows sorted by line number. A form with no fields gives an empty
        /// list.
        /// </summary>
        private List<FFLD_FormFields> GetFormFieldsforForm(int formnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetFormFieldsforForm));
                LogSend(msg);
            }

            lock (syncObject)
            {
                return (_dataContext.FFLD_FormFields.Where(formfield => formfield.FFLD_FormNr == formnr).OrderBy(formfield => formfield.FFLD_LineNr)).ToList();
            }
        }

        /// <summary>
        /// Joins fields to the form's link rows, so a field linked on several lines of the form
        /// appears once for each line, in line number order.
        /// </summary>
        private List<FIELD_Fields> GetFieldsinForm(int formnr, bool detachfields)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetFieldsinForm));
                LogSend(msg);
            }

            lock (syncObject)
            {
                var fields = _dataContext.FIELD_Fields.Join(
                                                            _dataContext.FFLD_FormFields,
                                                            field => field.FIELD_FieldNr,
                                                            ffld => ffld.FFLD_FieldNr,
                                                            (field, ffld) => new { field, ffld })
                                         .Where(h => h.ffld.FFLD_FormNr == formnr)
                                         .OrderBy(h => h.ffld.FFLD_LineNr)
                                         .Select(h => h.field)
                                         .ToList();

                // Detached fields are no longer tracked by the context, so changes to them are not
                // saved by SavePendingChanges. A field on several lines is detached once.
                if (detachfields)
                {
                    foreach (FIELD_Fields field in fields.Distinct())
                    {
                        _dataContext.Detach(field);
                    }
                }

                // ToList hands the caller a new list, separate from the one used for detaching.
                return fields.ToList();
            }
        }

        /// <summary>
        /// Appends the source form's fields to the target form in the source's line order. Line
        /// numbers on the target continue after its current maximum, and fields that
        /// InsertFormField reports as already present are skipped.
        /// </summary>
        private void CopyFormFieldsFromTo(int org_formnr, int copy_formnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(CopyFormFieldsFromTo));
                LogSend(msg);
            }

            lock (syncObject)
            {
                // The rows are materialised with ToList before the loop, because each
                // InsertFormField call saves changes to the same context while the loop runs.
                foreach (var org_field in _dataContext.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == org_formnr).OrderBy(ffld => ffld.FFLD_LineNr).ToList())
                {
                    InsertFormField(copy_formnr, org_field.FFLD_FieldNr, org_field.FFLD_Filter);
                }
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Builds a parser by reading the XML text with BarcodeStringParser.ReadXml. A null string
        /// gives null.
        /// </summary>
        private BarcodeStringParser GetBarcodeStringParser(string parserstring)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetBarcodeStringParser));
                LogSend(msg);
            }

            if (parserstring == null)
            {
                return null;
            }

            using (var sr = new StringReader(parserstring))
            {
                using (var reader = XmlReader.Create(sr))
                {
                    var bcParser = new BarcodeStringParser();
                    bcParser.ReadXml(reader);
                    return bcParser;
                }
            }
        }

        /// <summary>
        /// Decodes the stored bytes into XML text with Utils.ByteArrayToString, then parses that
        /// text. Null bytes give null.
        /// </summary>
        public BarcodeStringParser GetBarcodeStringParser(byte[] binaryBarcodeParser)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetBarcodeStringParser));
                LogSend(msg);
            }

            if (binaryBarcodeParser != null)
            {
                var parserstring = Utils.ByteArrayToString(binaryBarcodeParser);
                return GetBarcodeStringParser(parserstring);
            }
            return null;
        }

        /// <summary>
        /// Serialises the parser as XML inside an outer BarcodeStringParser element and returns the
        /// text encoded by Utils.StringToByteArray. This is the reverse of
        /// GetBarcodeStringParser(byte[]).
        /// </summary>
        public byte[] SetBarcodeStringParser(BarcodeStringParser barcodeParser)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(SetBarcodeStringParser));
                LogSend(msg);
            }

            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
            {
                // The outer element is written here, around whatever WriteXml writes, so that the
                // stored text forms a single root element.
                writer.WriteStartElement("BarcodeStringParser");
                barcodeParser.WriteXml(writer);
                writer.WriteEndElement();
            }

            var bcParser = sb.ToString();
            // An empty result gives null rather than an empty array.
            if (!string.IsNullOrEmpty(bcParser))
            {
                return Utils.StringToByteArray(bcParser);
            }
            return null;
        }

        /// <summary>
        /// Builds a file wildcard covering every measurement file of a sample. For example,
        /// sampleNr 42 gives "MEAS_00000000000042_??????.*": six characters for the measurement
        /// number, followed by any extension.
        /// </summary>
        public static string DeletePatternSample(int sampleNr)
        {
            const string meas = @"MEAS_";
            string sampleStr = string.Format(CultureInfo.InvariantCulture, "{0:D14}",  sampleNr);
            string filename = meas + sampleStr + @"_??????.*";
            return filename;
        }

        /// <summary>
        /// Gives the older file name form, which has two underscores after MEAS. For example,
        /// sample 42 and measurement 3 give "MEAS__00000000000042_000003.xml".
        /// </summary>
        private static string OldSuggestFileNameMeasurement(int sampleNr, int measurementNr)
        {
            string measStr = string.Format(CultureInfo.InvariantCulture, "MEAS__{0:D14}_{1:D6}.xml", sampleNr,  measurementNr);
            return measStr;
        }

        private static string OldSuggestPathNameMeasurement(string directory, int sampleNr, int measurementNr)
        {
            string filename = OldSuggestFileNameMeasurement(sampleNr, measurementNr);
            return Path.Combine(directory, filename);
        }

        /// <summary>
        /// Prefers the current file name. When that file is missing but a file with the older name
        /// exists, it is renamed on disk, so later reads find it under the current name. If neither
        /// file exists, the current name is still passed on to the reader.
        /// </summary>
        public IMeasurement MeasurementReadDetails(string directory, MEAS_Measurements dbo)
        {
            var filename = BaseMeasurement.SuggestPathNameMeasurement(directory, dbo.MEAS_SampleNr, dbo.MEAS_MeasurementNr);
            if (!File.Exists(filename))
            {
                var oldfilename = OldSuggestPathNameMeasurement(directory, dbo.MEAS_SampleNr, dbo.MEAS_MeasurementNr);
                if (File.Exists(oldfilename))
                {
                    File.Move(oldfilename, filename);
                }
            }

            return MeasurementReadDetailsFromFilePath(filename);
        }

        public (string module, string designation) GetModuleAndDesignation(string designationInDatabase)
        {
            return ModuleAndDesignationParser.GetModuleAndDesignationFromStoredDesignation(designationInDatabase);
        }

        /// <summary>
        /// Unlike MeasurementReadDetails, this looks only for the current file name and never
        /// renames an older file.
        /// </summary>
        public IMeasurement SPCMeasurementReadDetails(string directory, ISPCMeasurement spcMeasurement)
        {
            string filename = BaseMeasurement.SuggestPathNameMeasurement(directory, spcMeasurement.SampleNr, spcMeasurement.MeasurementNr);
            return MeasurementReadDetailsFromFilePath(filename);
        }

        /// <summary>
        /// A bare file name, marked by containspath false, is resolved against the configured
        /// results directory before reading.
        /// </summary>
        public IMeasurement MeasurementReadDetailsFromFilePath(string fileName, bool containspath = true)
        {
            if (!containspath)
            {
                fileName = Path.Combine(_databaseFunctionalityParameters.ResultsDir, fileName);
            }

            return BaseMeasurement.ReadMeasurement(fileName, _xmlDeserializationSupport);
        }

        /// <summary>
        /// Maps each SPC measurement to its detail file read from the results directory. A null
        /// input gives null. Measurements whose details come back null are traced and left out, so
        /// the dictionary can hold fewer entries than the input.
        /// </summary>
        public IDictionary<ISPCMeasurement, IMeasurement> SPCMeasurements2Measurements(IEnumerable<ISPCMeasurement> spcMeasurements)
        {
            if (spcMeasurements == null)
            {
                return null;
            }

            var dictionary = new Dictionary<ISPCMeasurement, IMeasurement>();
            // The second OrderBy re-sorts the whole sequence, so the loop runs mainly by
            // MeasurementNr. SampleNr only decides the order between entries that have the same
            // measurement number.
            foreach (ISPCMeasurement spcMeasurement in spcMeasurements.OrderBy(m => m.SampleNr).OrderBy(m => m.MeasurementNr).ToList())
            {
                // retrieve the measurement details from the local file
                IMeasurement measurement = SPCMeasurementReadDetails(_databaseFunctionalityParameters.ResultsDir, spcMeasurement);
                if (measurement != null)
                {
                    // Dictionary.Add throws if the same key occurs twice in the input.
                    dictionary.Add(spcMeasurement, measurement);
                }
                else
                {
                    Trace.WriteLine(string.Format("Cannot retrieve detailed measurement results for measurement #{0} in sample #{1}", spcMeasurement.MeasurementNr, spcMeasurement.SampleNr));
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Returns the distinct matrix location identifiers recorded for an automation. It returns
        /// null, not an empty list, when the automation has no measurements.
        /// </summary>
        public List<string> GetMatrixLocationStringForAutomation(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetMatrixLocationStringForAutomation));
                LogSend(msg);
            }

            lock (syncObject)
            {
                var distinctMatrixLocationStrings = _dataContext.MEAS_Measurements
                                                                .OrderByDescending(meas => meas.MEAS_MeasurementNr)
                                                                .Where(meas => meas.MEAS_AutomationNr == automationNr)
                                                                .Select(meas => meas.MEAS_MatrixLocationsIdentifier);
                // Count runs one query and Distinct().ToList() runs another.
                if (distinctMatrixLocationStrings != null && distinctMatrixLocationStrings.Count() > 0)
                {
                    return distinctMatrixLocationStrings.Distinct().ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Counts the sample's measurements numbered at or below seqnr. For example, with numbers
        /// 1, 2, 4 and 7 and seqnr 4, the result is 3. The descending sort does not change the
        /// count.
        /// </summary>
        private int GetMeasurementCounterInSample(int samplenr, int seqnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetMeasurementCounterInSample));
                LogSend(msg);
            }

            lock (syncObject)
            {
                return _dataContext.MEAS_Measurements.OrderByDescending(meas => meas.MEAS_MeasurementNr).Where(meas => (meas.MEAS_SampleNr == samplenr && meas.MEAS_MeasurementNr <= seqnr)).Count();
            }
        }

        public int CountMeasurementsforSampleNr(int samplenr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(CountMeasurementsforSampleNr));
                LogSend(msg);
            }

            lock (syncObject)
            {
                return _dataContext.MEAS_Measurements.OrderByDescending(meas => meas.MEAS_MeasurementNr).Where(meas => meas.MEAS_SampleNr == samplenr).Count();
            }
        }

        /// <summary>
        /// Returns null when no measurement matches both the sample number and the measurement
        /// number.
        /// </summary>
        public MEAS_Measurements GetMeasurement(int samplenr, int measnr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetMeasurement));
                LogSend(msg);
            }

            lock (syncObject)
            {
                return _dataContext.MEAS_Measurements.Where(meas => meas.MEAS_SampleNr == samplenr && meas.MEAS_MeasurementNr == measnr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns 0 when there is no context or no measurement set. Otherwise it counts every row
        /// and traces the count together with the time the query took, in seconds to three
        /// decimals.
        /// </summary>
        private int GetTotalNumberOfMeasurements()
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetTotalNumberOfMeasurements));
                LogSend(msg);
            }

            if (_dataContext == null )
            {
                return 0;
            }

            lock (syncObject)
            {
                if (_dataContext.MEAS_Measurements == null)
                {
                    return 0;
                }

                var sw = Stopwatch.StartNew();
                var n = _dataContext.MEAS_Measurements.Count();
                sw.Stop();
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Total nr of measurements = {0} ({1:F3} [s])", n, sw.Elapsed.TotalSeconds));
                return n;
            }
        }

        /// <summary>
        /// Copies a measurement and its results into another sample, numbering the copy one past
        /// GetLastMeasurementNr for that sample. On any exception it passes the exception to
        /// Utils.HandleException and returns null.
        /// </summary>
        public MEAS_Measurements TransferMeasurement(MEAS_Measurements meas, int samplenr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(TransferMeasurement));
                LogSend(msg);
            }

            // The new number is worked out before the lock is taken. For example, if the target
            // sample's last measurement is 4, the copy becomes measurement 5.
            var newmeas = new MEAS_Measurements
            {
                MEAS_MethodHistoryNr = meas.MEAS_MethodHistoryNr,
                MEAS_Percentage = meas.MEAS_Percentage,
                MEAS_Remark = meas.MEAS_Remark,
                MEAS_ResultcodeIndex = meas.MEAS_ResultcodeIndex,
                MEAS_SensorHistoryNr = meas.MEAS_SensorHistoryNr,
                MEAS_StartDate = meas.MEAS_StartDate,
                MEAS_StartTime = meas.MEAS_StartTime,
                MEAS_TesterHistoryNr = meas.MEAS_TesterHistoryNr,
                MEAS_UserHistoryNr = meas.MEAS_UserHistoryNr,
                MEAS_AutomationNr = meas.MEAS_AutomationNr,
                MEAS_AutomationPositionNr = meas.MEAS_AutomationPositionNr,
                MEAS_Disabled = meas.MEAS_Disabled,
                MEAS_EndDate = meas.MEAS_EndDate,
                MEAS_EndTime = meas.MEAS_EndTime,
                MEAS_MeasurementNr = GetLastMeasurementNr(samplenr) + 1,
                MEAS_SampleNr = samplenr,
                MEAS_TestTime = meas.MEAS_TestTime
            };

            lock (syncObject)
            {
                try
                {
                    _dataContext.AddObject(nameof(MEAS_Measurements), newmeas);
                    // The first save stores the new measurement row before its results are copied
                    // under its sample and measurement numbers. An exception after this point
                    // still leaves that row saved.
                    SavePendingChanges();
                    // Results are read by the source measurement's keys. TransferResult gives each
                    // copy the new keys, and the second save stores the copies.
                    foreach (MRES_MeasurementResults mres in GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr))
                    {
                        var newmres = TransferResult(mres, newmeas.MEAS_SampleNr, newmeas.MEAS_MeasurementNr);
                        newmeas.SPCMeasurementResults.Add(newmres);
                    }
                    SavePendingChanges();
                    return newmeas;
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception, false);
                }
                return null;
            }
        }

        /// <summary>
        /// Works only when the instance is a MEAS_Measurements; any other ISPCMeasurement gives
        /// null, as does a failed transfer.
        /// </summary>
        public ISPCMeasurement TransferSPCMeasurement(ISPCMeasurement spcMeasurement, int samplenr)
        {
            MEAS_Measurements meas = spcMeasurement as MEAS_Measurements;
            if (meas != null)
            {
                var newmeas = TransferMeasurement(meas, samplenr);
                if (newmeas == null)
                {
                    return null;
                }
                newmeas.SetSPCResults(false);
                // TransferMeasurement copies only the result code index, so the resolved result
                // code object is taken from the source measurement.
                newmeas.SPCResultcode = spcMeasurement.SPCResultcode;
                return newmeas;
            }
            return null;
        }

        /// <summary>
        /// Loads a sample's measurements in number order and fills each one's SPC view: it resolves
        /// the result code from its index and reloads its results in result number order.
        /// </summary>
        public List<ISPCMeasurement> GetAllSPCMeasurementsForSample(int sampleNr)
        {
            if (tsDatabaseActivity?.TraceVerbose == true)
            {
                var msg = Utils45.GetNameOfCallingFunction(nameof(GetAllSPCMeasurementsForSample));
                LogSend(msg);
            }

            var measurements = new List<ISPCMeasurement>();
            lock (syncObject)
            {
                // first retrieve all the measurements for this sample
                foreach (MEAS_Measurements measurement in _dataContext.MEAS_Measurements.Where(meas => meas.MEAS_SampleNr == sampleNr).OrderBy(meas => meas.MEAS_MeasurementNr))
                {
                    if (measurement.MEAS_ResultcodeIndex == null)
                    {
                        // A measurement without a result code index gets a null result code
                        // instead of a lookup.
                        measurement.SPCResultcode = null;
                    }
                    else
                    {
                        measurement.SPCResultcode = GetResultcodeByIndex(measurement.MEAS_ResultcodeIndex.Value);
                    }

                    var spcMeasurementResults = _dataContext.MRES_MeasurementResults.OrderBy(mres => mres.MRES_ResultNr).Where(mres => (mres.MRES_SampleNr == measurement.MEAS_SampleNr && mres.MRES_MeasurementNr == measurement.MEAS_MeasurementNr));
                    // The collection is cleared first, so calling this method again does not add
                    // the same results twice.
                    measurement.SPCMeasurementResults.Clear();
                    foreach (ISPCMeasurementResult spcMeasurementResult in spcMeasurementResults)
                    {
                        measurement.SPCMeasurementResults.Add(spcMeasurementResult);
                    }
                    measurement.SetSPCResults(false);
                    measurements.Add(measurement);
                }
            }
            return measurements;
        }

        #endregion
    }
}
