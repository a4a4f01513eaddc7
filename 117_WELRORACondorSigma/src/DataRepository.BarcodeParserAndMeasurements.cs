/*
 * Handles a data repository's form-field lookups and copies, converts barcode parsers between XML
 * and byte arrays, and reads, counts, lists and copies measurements. Database work goes through
 * the shared _dataContext while holding a lock on syncObject, and most methods first log their
 * caller's name when verbose database tracing is on. Measurement details come from per-measurement
 * files in a results directory. A file still under the older name is renamed to the current name
 * before it is read. A transfer copies a measurement row and then its results to another sample,
 * saving between the two steps so the new row is stored before its results are attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Data.Entity.SqlServer;
using WELRORA.SPCDatabase;
using WELRORA.SPC.SensorAssemblies;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView, ILookupResultCodesService, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Joins the form's field lines to their field records and orders them by line number, so a
        /// field placed on several lines appears once per line in the result.
        /// </summary>
        private List<FIELD_Fields> GetFieldsinForm(int formnr, bool detachfields)
        {
            // The trace switch may be null, and the null-conditional plus "?? false" treats that
            // as off, so logging happens only when the switch exists and is verbose.
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            // The query runs and is materialized inside the lock, so no other caller uses
            // _dataContext while the entities are read or detached.
            lock (syncObject)
            {
                var fields = from field in _dataContext.FIELD_Fields
                             join ffld in _dataContext.FFLD_FormFields on field.FIELD_FieldNr equals ffld.FFLD_FieldNr
                             where ffld.FFLD_FormNr == formnr
                             orderby ffld.FFLD_LineNr
                             select field;
                var fieldlist = fields.ToList<FIELD_Fields>();
                // The query runs once; the same entities are detached when requested, each once
                // even if its field stands on several lines, and then returned.
                if (detachfields)
                {
                    foreach (var field in fieldlist.Distinct())
                        _dataContext.Detach(field);
                }
                return fieldlist;
            }
        }

        /// <summary>
        /// Appends each line of the source form to the target form in line order, keeping the field
        /// number and filter flag, and saves once after all lines are inserted.
        /// </summary>
        private void CopyFormFieldsFromTo(int org_formnr, int copy_formnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                // ToList finishes reading the source lines before any insert, so the loop never
                // enumerates the set it is adding to, even when both form numbers are the same.
                foreach (FFLD_FormFields field in _dataContext.FFLD_FormFields.Where(ffld => ffld.FFLD_FormNr == org_formnr).OrderBy(ffld => ffld.FFLD_LineNr).ToList<FFLD_FormFields>())
                {
                    InsertFormField(copy_formnr, field.FFLD_FieldNr, field.FFLD_Filter);
                }
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Returns null for a null string; otherwise the parser fills itself from an XML reader
        /// over the text, and both readers are disposed once it returns.
        /// </summary>
        private BarcodeStringParser GetBarcodeStringParser(string parserstring)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            if (parserstring != null)
            {
                using (System.IO.StringReader stringReader = new System.IO.StringReader(parserstring))
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stringReader))
                {
                    BarcodeStringParser parser = new BarcodeStringParser();
                    parser.ReadXml(reader);
                    return parser;
                }
            }
            return null;
        }

        /// <summary>
        /// Reverses SetBarcodeStringParser: the stored bytes are turned back into text with
        /// Utils.ByteArrayToString and parsed as XML. A null array gives null.
        /// </summary>
        public BarcodeStringParser GetBarcodeStringParser(byte[] binaryBarcodeParser)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            if (binaryBarcodeParser != null)
            {
                var parserstring = Utils.ByteArrayToString(binaryBarcodeParser);
                return GetBarcodeStringParser(parserstring);
            }
            return null;
        }

        public byte[] SetBarcodeStringParser(BarcodeStringParser barcodeParser)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            // The parser's own XML is wrapped in a BarcodeStringParser root element and written
            // with the shared writer settings into this builder.
            StringBuilder prettyXml = new StringBuilder();
            string parserstring;
            using (var writer = System.Xml.XmlWriter.Create(prettyXml, Utils.MyXmlWriterSettings))
            {
                writer.WriteStartElement("BarcodeStringParser");
                barcodeParser.WriteXml(writer);
                writer.WriteEndElement();
            }
            // The text is read only after the using block, because disposing the writer flushes
            // its buffered output into the builder.
            parserstring = prettyXml.ToString();
            // Empty output yields null rather than an empty array.
            if (!string.IsNullOrEmpty(parserstring))
            {
                return Utils.StringToByteArray(parserstring);
            }
            return null;
        }

        /// <summary>
        /// Builds a wildcard name for every file of a sample. For sample 42 it gives
        /// "MEAS_00000000000042_??????.*", where each "?" stands for one character of the six-digit
        /// measurement number and "*" matches any extension.
        /// </summary>
        public static string DeletePatternSample(int sampleNr)
        {
            return "MEAS_"
                + string.Format(System.Globalization.CultureInfo.InvariantCulture
                , "{0:D14}_??????.*"
                , sampleNr);
        }

        /// <summary>
        /// The older name format puts an extra underscore after "MEAS_". For sample 42, measurement
        /// 7, it gives "MEAS__00000000000042_000007.xml".
        /// </summary>
        static private string OldSuggestFileNameMeasurement(int sampleNr, int measurementNr)
        {
            return "MEAS_"
                + string.Format(System.Globalization.CultureInfo.InvariantCulture
                , "_{0:D14}_{1:D6}.xml"
                , sampleNr
                , measurementNr);
        }

        static private string OldSuggestPathNameMeasurement(string directory, int sampleNr, int measurementNr)
        {
            string filename = OldSuggestFileNameMeasurement(sampleNr, measurementNr);
            return System.IO.Path.Combine(directory
                , filename
            );
        }

        /// <summary>
        /// Reads details from the current-name file in the directory. If only the old-name file
        /// exists, it is first renamed to the current name. If neither exists, the missing current
        /// path is still passed to ReadMeasurement.
        /// </summary>
        public IMeasurement MeasurementReadDetails(string directory, MEAS_Measurements dbo)
        {
            string fullpath = BaseMeasurement.SuggestPathNameMeasurement(directory, dbo.MEAS_SampleNr, dbo.MEAS_MeasurementNr);
            if (!System.IO.File.Exists(fullpath))
            {
                string oldfullpath = OldSuggestPathNameMeasurement(directory, dbo.MEAS_SampleNr, dbo.MEAS_MeasurementNr);
                if (System.IO.File.Exists(oldfullpath))
                {
                    System.IO.File.Move(oldfullpath, fullpath);
                }
            }
            return MeasurementReadDetailsFromFilePath(fullpath);
        }

        /// <summary>
        /// The lock is taken once per measurement, not for the whole batch. Each measurement's
        /// results are detached before the measurement itself.
        /// </summary>
        public void DetachSPCMeasurements(IEnumerable<ISPCMeasurement> spcmeasurementstodetach)
        {
            foreach (var spcmeasurementtodetach in spcmeasurementstodetach)
            {
                lock (syncObject)
                {
                    foreach (ISPCMeasurementResult dbores in spcmeasurementtodetach.SPCMeasurementResults)
                        _dataContext.Detach(dbores);
                    _dataContext.Detach(spcmeasurementtodetach);
                }             
            }
        }

        /// <summary>
        /// Unlike MeasurementReadDetails, this method does not look for or rename an old-name file.
        /// </summary>
        public IMeasurement SPCMeasurementReadDetails(string directory, ISPCMeasurement spcMeasurement)
        {
            string fullpath = BaseMeasurement.SuggestPathNameMeasurement(directory, spcMeasurement.SampleNr, spcMeasurement.MeasurementNr);
            return MeasurementReadDetailsFromFilePath(fullpath);
        }

        /// <summary>
        /// When containspath is false, the name is treated as relative to the machine's results
        /// directory.
        /// </summary>
        public IMeasurement MeasurementReadDetailsFromFilePath(string fileName, bool containspath = true)
        {
            if (!containspath)
            {
                fileName = System.IO.Path.Combine(machineParameters.ResultsDir, fileName);
            }
            return BaseMeasurement.ReadMeasurement(fileName, _xmlDeserializationSupport);
        }

        /// <summary>
        /// Measurements whose details come back null are left out of the dictionary and traced.
        /// Passing the same measurement twice makes Dictionary.Add throw.
        /// </summary>
        public IDictionary<ISPCMeasurement, IMeasurement> SPCMeasurements2Measurements(IEnumerable<ISPCMeasurement> spcMeasurements)
        {
            Dictionary<ISPCMeasurement, IMeasurement> dict = new Dictionary<ISPCMeasurement, IMeasurement>();
            foreach (var spcMeasurement in spcMeasurements)
            {
                var measurement = SPCMeasurementReadDetails(machineParameters.ResultsDir, spcMeasurement);
                if (measurement != null)
                {
                    dict.Add(spcMeasurement, measurement);
                }
                else
                {
                    Trace.WriteLine(string.Format("Cannot retrieve detailed measurement results for measurement #{0} in sample #{1}", spcMeasurement.MeasurementNr, spcMeasurement.SampleNr));
                }
            }
            return dict;
        }
        
        /// <summary>
        /// Returns the distinct matrix-location strings stored for the automation, or null when it
        /// has no measurements. The query goes to the database twice: once to count and once to
        /// fetch.
        /// </summary>
        public List<string> GetMatrixLocationStringForAutomation(int automationNr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                IQueryable<string> linqstrings = ((from meas in _dataContext.MEAS_Measurements orderby meas.MEAS_MeasurementNr descending where meas.MEAS_AutomationNr == automationNr select meas.MEAS_MatrixLocationsIdentifier));
                if (linqstrings != null && linqstrings.Count() > 0)
                {
                    return linqstrings.Distinct().ToList<string>();
                }
            }
            return null;
        }

        /// <summary>
        /// Counts the sample's measurements numbered at or below seqnr. With measurements 1, 2 and
        /// 5 and seqnr 5, the result is 3. The ordering does not change the count.
        /// </summary>
        private int GetMeasurementCounterInSample(int samplenr, int seqnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                return (from meas in _dataContext.MEAS_Measurements orderby meas.MEAS_MeasurementNr descending where meas.MEAS_SampleNr == samplenr && meas.MEAS_MeasurementNr <= seqnr select meas).Count();
            }
        }

        public int CountMeasurementsforSampleNr(int samplenr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                return (from meas in _dataContext.MEAS_Measurements orderby meas.MEAS_MeasurementNr descending where meas.MEAS_SampleNr == samplenr select meas).Count();
            }
        }

        /// <summary>
        /// Returns null when the sample has no measurement with that number.
        /// </summary>
        public MEAS_Measurements GetMeasurement(int samplenr, int measnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                return _dataContext.MEAS_Measurements.Where(meas => meas.MEAS_SampleNr == samplenr && meas.MEAS_MeasurementNr == measnr).FirstOrDefault<MEAS_Measurements>();
            }
        }

        /// <summary>
        /// Returns 0 when there is no context or measurement set. Otherwise the count query is
        /// timed and its result and duration in seconds are traced.
        /// </summary>
        private int GetTotalNumberOfMeasurements()
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            if (_dataContext == null)
                return 0;
            lock (syncObject)
            {
                if (_dataContext.MEAS_Measurements == null)
                    return 0;

                System.Diagnostics.Stopwatch sw = Stopwatch.StartNew();
                int count = _dataContext.MEAS_Measurements.Count();
                sw.Stop();
                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Total nr of measurements = {0} ({1:F3} [s])", count, sw.Elapsed.TotalSeconds));
                return count;
            }
        }

        /// <summary>
        /// Builds a fragment to append to a WHERE clause. For each filter-flagged field of the
        /// form, it finds the sample's chosen item and that item's value. Fields with no item for
        /// the sample, or no matching item record, are skipped. No filter fields or a null list
        /// gives an empty string.
        /// </summary>
        private string FormQueryWhereString(int formnr, int sampnr)
        {
            string formquerystr = "";
            List<FIELD_Fields> fields = GetAllFields().ToList();
            List<FFLD_FormFields> formfields = GetFormFieldsforForm(formnr);
            if (formfields != null)
            {
                foreach (FFLD_FormFields formfield in formfields)
                {
                    if (formfield.FFLD_Filter)
                    {
                        var formfieldvalueitem = GetSampleItemforSampleNrFieldNr(sampnr, formfield.FFLD_FieldNr);
                        if (formfieldvalueitem != null)
                        {
                            var field = GetFieldItem(formfield.FFLD_FieldNr, formfieldvalueitem.SITM_ItemNr);
                            if (field != null)
                            {
                                // The field number is padded to two digits and single quotes are
                                // doubled. Field 3 with value A'B gives " AND
                                // (FormField03='A''B')". A null value is formatted as an empty
                                // string, giving ''.
                                string filterstr = " AND " + string.Format("(FormField{0}='{1}')", string.Format("{0:D2}",formfield.FFLD_FieldNr), field.FITM_Value?.Replace("'", "''"));
                                formquerystr += filterstr;
                            }
                        }
                    }
                }
            }
            return formquerystr;
        }


        public List<MEAS_Measurements> GetMeasurementsForAutomationPosition(int autonr, int posnr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                var query = from meas in _dataContext.MEAS_Measurements where meas.MEAS_AutomationNr == autonr && meas.MEAS_AutomationPositionNr == posnr select meas;
                return query.ToList<MEAS_Measurements>();
            }
        }

        /// <summary>
        /// Copies the measurement's columns into a new row under samplenr. The measurement number
        /// is one past the sample's last, so a last number of 4 gives 5.
        /// </summary>
        public MEAS_Measurements TransferMeasurement(MEAS_Measurements meas, int samplenr)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());

            MEAS_Measurements target = new MEAS_Measurements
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
                    // The new row is inserted and saved first, then the source results are read
                    // and each one is copied under the new sample and measurement numbers. A
                    // second save stores the copied results.
                    _dataContext.AddObject("MEAS_Measurements", target);
                    SavePendingChanges();

                    var results = GetMeasurementResults(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
                    foreach (var result in results)
                    {
                        MRES_MeasurementResults restarget = TransferResult(result, target.MEAS_SampleNr, target.MEAS_MeasurementNr);
                        target.SPCMeasurementResults.Add(restarget);
                    }
                    SavePendingChanges();
                    return target;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            return null;
        }

        public ISPCMeasurement TransferSPCMeasurement(ISPCMeasurement spcMeasurement, int samplenr)
        {
            // Only MEAS_Measurements instances can be transferred. Any other ISPCMeasurement gives
            // null.
            if (spcMeasurement is MEAS_Measurements measurementDBO)
            {
                MEAS_Measurements target = TransferMeasurement(measurementDBO, samplenr);
                // TransferMeasurement can return null after a failure, and then null is returned.
                if (target == null)
                {
                    return null;
                }
                target.SetSPCResults(false);
                // The source's SPC result code is assigned after SetSPCResults(false), so the copy
                // ends with the source's code whatever that call sets.
                target.SPCResultcode = spcMeasurement.SPCResultcode;
                return target;
            }
            return null;
        }

        /// <summary>
        /// A null maxrecords returns all of the sample's measurements with no ordering. Otherwise
        /// the sample key is constant, so the descending sort keeps the highest measurement
        /// numbers, and the result is re-sorted ascending. With measurements 1 to 10 and maxrecords
        /// 3, the result is 8, 9, 10.
        /// </summary>
        public List<MEAS_Measurements> GetMeasurementsForSampleNr(int samplenr, int? maxrecords)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
                LogSend(Utils45.GetNameOfCallingFunction());
            lock (syncObject)
            {
                if (maxrecords == null)
                    return _dataContext.MEAS_Measurements.Where(meas => meas.MEAS_SampleNr == samplenr).ToList<MEAS_Measurements>();
                return _dataContext.MEAS_Measurements.Where(meas => meas.MEAS_SampleNr == samplenr).OrderByDescending(meas => meas.MEAS_SampleNr).ThenByDescending(meas => meas.MEAS_MeasurementNr).Take(maxrecords.Value).OrderBy(m => m.MEAS_SampleNr).ThenBy(m => m.MEAS_MeasurementNr).ToList<MEAS_Measurements>();
            }
        }

        /// <summary>
        /// Measurements whose result collection is null or empty get their results loaded from the
        /// database and added. SetSPCResults(false) is then called on each of them, while
        /// measurements that already have results are left unchanged.
        /// </summary>
        public IList<ISPCMeasurement> GetSPCMeasurementsForSampleNr(int samplenr, int? maxrecords)
        {
            List<ISPCMeasurement> repository_results = GetMeasurementsForSampleNr(samplenr, maxrecords).Cast<ISPCMeasurement>().ToList<ISPCMeasurement>();
            var nonenabledresults = repository_results?.Where(m => m.SPCMeasurementResults == null || m.SPCMeasurementResults.Count == 0);
            if (nonenabledresults != null && nonenabledresults.Count() > 0)
            {
                foreach (ISPCMeasurement meas in nonenabledresults)
                {
                    List<MRES_MeasurementResults> results = GetMeasurementResults(meas.SampleNr, meas.MeasurementNr);
                    foreach (var v in results)
                    {
                        meas.SPCMeasurementResults.Add(v);
                    }
                    meas.SetSPCResults(false);
                }
            }

            // A new list is returned rather than repository_results itself.
            return repository_results.ToList<ISPCMeasurement>();
        }
    }
}
