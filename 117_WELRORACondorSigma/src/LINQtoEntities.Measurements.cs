/*
 * Reads, filters, copies, deletes and updates measurement rows through an Entity Framework object
 * context, while each measurement's detailed results live in a separate file under the results
 * directory. Each database method first logs the calling function name when verbose tracing is on,
 * then takes the shared syncObject lock around its database work. The filter builders return SQL
 * text that is meant to follow "MEAS_Measurements.MEAS_SampleNr" directly, and
 * GetMeasurementsForWhereClause turns that text into a full query. Transfer, delete and update
 * combine database changes, committed through SavePendingChanges, with reading, writing or
 * removing the matching measurement file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Data.Entity.Core.Metadata.Edm;
using WELRORA.CondorSigma.Properties;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    internal partial class LINQtoEntities : ITesterRepository, IDisposable, INotifyPropertyChanged
    {
        // Read detailed information from file
        public IMeasurement MeasurementReadDetailsFromFilePath(string fileName)
        {
            // Takes a full file path and uses the class's xmlDeserializationSupport, whereas
            // DboMeasurements2Measurements builds each path from the sample and measurement
            // numbers.
            return BaseMeasurement.ReadMeasurement(fileName, xmlDeserializationSupport);
        }

        // Convert links to measurements in database to actual measurements
        public List<IMeasurement> DboMeasurements2Measurements(IEnumerable<MEAS_Measurements> dboMeasurements)
        {
            List<IMeasurement> measurements = new List<IMeasurement>();

            foreach (MEAS_Measurements dbMeas in dboMeasurements)
            {
                // A null result means the details file could not be read. Such rows are traced and
                // skipped, so the returned list can be shorter than the input, and the input order
                // is kept.
                IMeasurement meas = MeasurementReadDetails(machineParameters.ResultsDir, dbMeas);
                if (meas != null)
                {
                    measurements.Add(meas);
                }
                else
                {
                    Trace.WriteLine(string.Format("Cannot retrieve detailed measurement results for measurement #{0} in sample #{1}", dbMeas.MEAS_MeasurementNr, dbMeas.MEAS_SampleNr));
                }
            }

            return measurements;
        }

        // Get latest measurement for sample
        public MEAS_Measurements GetLatestMeasurementforSampleNr(int samplenr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetLatestMeasurementforSampleNr"));
            lock (syncObject)
            {
                // Sorting descending lets FirstOrDefault return the row with the highest
                // measurement number in the sample, or null when the sample has none.
                return (from meas in database.MEAS_Measurements
                        orderby meas.MEAS_MeasurementNr descending
                        where meas.MEAS_SampleNr == samplenr
                        select meas).FirstOrDefault();
            }
        }

        private int GetMeasurementCounterInSample(int samplenr, int seqnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetMeasurementCounterInSample"));
            lock (syncObject)
            {
                // Counts the sample's measurements numbered up to and including seqnr, which gives
                // a measurement's position in its sample even when numbers have gaps. For example,
                // measurements 1, 2 and 5 with seqnr 3 give 2. The ordering has no effect on the
                // count.
                return (from meas in database.MEAS_Measurements
                        orderby meas.MEAS_MeasurementNr descending
                        where meas.MEAS_SampleNr == samplenr &&
                              meas.MEAS_MeasurementNr <= seqnr
                        select meas).Count();
            }
        }

        public int CountMeasurementsforSampleNr(int samplenr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("CountMeasurementsforSampleNr"));
            lock (syncObject)
            {
                // Returns 0 for a sample with no measurements. As above, the ordering does not
                // change the count.
                return (from meas in database.MEAS_Measurements
                        orderby meas.MEAS_MeasurementNr descending
                        where meas.MEAS_SampleNr == samplenr
                        select meas).Count();
            }
        }

        public MEAS_Measurements GetMeasurement(int samplenr, int measnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetMeasurement"));
            lock (syncObject)
            {
                // Returns null when no row has this sample and measurement number pair.
                return
                (from meas in database.MEAS_Measurements
                 where (meas.MEAS_SampleNr == samplenr && meas.MEAS_MeasurementNr == measnr)
                 select meas).FirstOrDefault();
            }
        }

        public MEAS_Measurements GetLastMeasurementForMethodNr(int methodNr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetLastMeasurementForMethodNr"));
            lock (syncObject)
            {
                // The join goes through method history, so measurements made under any history
                // entry of the method qualify. The ordering uses MEAS_MeasurementNr alone, and the
                // sample number plays no part in which row comes first.
                var s = (from meas in database.MEAS_Measurements
                         join mhis in database.MHIS_MethodHistory on meas.MEAS_MethodHistoryNr equals mhis.MHIS_MethodHistoryNr
                         where mhis.MHIS_MethodNr == methodNr
                         orderby meas.MEAS_MeasurementNr descending
                         select meas);
                return s.FirstOrDefault();
            }
        }

        // Return total number of measurements in database
        private int GetTotalNumberOfMeasurements()
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetTotalNumberOfMeasurements"));
            lock (syncObject)
            {
                // Returns 0 instead of throwing when the context or its measurement set is null.
                if (database == null)
                    return 0;
                if (database.MEAS_Measurements == null)
                    return 0;

                // This timing is traced at every call, whether or not verbose tracing is on.
                Stopwatch watch = Stopwatch.StartNew();

                int nrmeas = (from meas in database.MEAS_Measurements
                              select meas).Count();

                watch.Stop();
                // The invariant culture fixes the output to a form like "Total nr of measurements
                // = 1200 (0.125 [s])", with a dot and three decimals.
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Total nr of measurements = {0} ({1:F3} [s])", nrmeas, watch.Elapsed.TotalSeconds));
                return nrmeas;
            }
        }

        public List<MEAS_Measurements> GetAllMeasurements()
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetAllMeasurements"));
            lock (syncObject)
            {
                // Loads the whole measurement table into memory.
                return database.MEAS_Measurements.ToList();
            }

        }

        public string GetSampleNumberFilter(int sampleNr)
        {
            // Fills the class's sample-number template with sampleNr. The result is meant to be
            // passed to GetMeasurementsForWhereClause.
            return string.Format(wheresamplenrquery, sampleNr);
        }

        public string GetGRRFilter(string sensorSerialnumber, string testerSerialNr)
        {
            var limitsamples = "";
            var testersettingnr = "";

            if (machineParameters.LimitNrofrecords)
            {
                // With Nrofrecords 500 this yields "500=500 AND ", a condition that is always
                // true. It puts the record count into the query text without narrowing the rows.
                limitsamples = string.Format("{0}={0} AND ",
                                                machineParameters.Nrofrecords);
            }

            // When no tester setting is found for the serial number, no tester condition is added,
            // so measurements from all tester settings match.
            int? testerSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr);
            if (testerSettingNr == null)
            {
                testersettingnr = "";
            }
            else
            {
                // The setting number is an integer, so it is appended without quotes.
                testersettingnr = "AND View_Query.SAMP_TesterSettingNr=" + testerSettingNr;
            }

            if (machineParameters.LimitNrSamples)
            {
                // The sensor serial number is text, so it goes through SqlLiteral before being
                // placed in the template.
                return string.Format(wheregrrquerylimit,
                    machineParameters.NrSamples,
                     limitsamples, SqlLiteral(sensorSerialnumber), testersettingnr);
            }
            return string.Format(wheregrrquerynolimit,
                                    limitsamples, SqlLiteral(sensorSerialnumber), testersettingnr);
        }

        public string GetAutomationFilter(int methodnr, string testerSerialNr)
        {
            var limitsamples = "";
            var testersettingnr = "";
            if (machineParameters.LimitNrofrecords)
            {
                limitsamples = string.Format("{0}={0} AND ",
                                                machineParameters.Nrofrecords);
            }

            int? testerSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr);
            if (testerSettingNr == null)
            {
                testersettingnr = "";
            }
            else
            {
                testersettingnr = "AND View_Query.SAMP_TesterSettingNr=" + testerSettingNr;
            }

            if (machineParameters.LimitNrSamples)
            {
                // Keeps the NrSamples highest sample numbers that have results for the method. For
                // example, with NrSamples 25 only the 25 newest-numbered samples pass.
                return string.Format(" IN (SELECT DISTINCT TOP {0} View_Query.MRES_SampleNr FROM View_Query WHERE {1}View_Query.MHIS_MethodNr={2} {3} ORDER BY View_Query.MRES_SampleNr DESC)",
                    machineParameters.NrSamples,
                     limitsamples, methodnr, testersettingnr);
            }
            return string.Format(wheremethodquerynolimit, limitsamples,
                                     methodnr, testersettingnr);
        }

        public string GetMethodFormFilter(int methodnr, int formnr, int? maxsamples, string testerSerialNr)
        {
            var limitsamples = "";
            var where = "";
            var testersettingnr = "";

            if (machineParameters.LimitNrofrecords)
            {
                limitsamples = string.Format("{0}={0} AND ",
                                                machineParameters.Nrofrecords);
            }
            
            // Form number 0 selects measurements without a form, which match on FORM_FormNr IS
            // NULL rather than on equality with 0.
            if (formnr == 0)
            {
                where = "AND View_Query.FORM_FormNr IS NULL";
            }
            else
            {
                where = "AND View_Query.FORM_FormNr=" + formnr;
            }

            int? testerSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr);
            if (testerSettingNr == null)
            {
                testersettingnr = "";
            }
            else
            {
                testersettingnr = "AND View_Query.SAMP_TesterSettingNr=" + testerSettingNr;
            }
            // Here the caller's maxsamples decides the sample limit instead of
            // machineParameters.LimitNrSamples, unlike the GRR and automation builders.
            if (maxsamples != null)
            {
                return string.Format(" IN (SELECT DISTINCT TOP {0} View_Query.MRES_SampleNr FROM View_Query WHERE {1}View_Query.MHIS_MethodNr={2} {3} {4} ORDER BY View_Query.MRES_SampleNr DESC)",
                    maxsamples, limitsamples,
                     methodnr, where, testersettingnr);

            }
            return string.Format(whereformquerynolimit, limitsamples,
                                     methodnr, where, testersettingnr);
        }

        /// <summary>
        /// Builds the same filter as the overload above and adds conditions that keep only rows
        /// whose filter form fields hold the same values as sample samplenr.
        /// </summary>
        public string GetMethodFormFilter(int methodnr, int formnr, int samplenr, int? maxsamples, string testerSerialNr)
        {
            var limitsamples = "";
            var where = "";
            var testersettingnr = "";
            if (machineParameters.LimitNrofrecords)
            {
                limitsamples = string.Format("{0}={0} AND ",
                                                machineParameters.Nrofrecords);
            }

            if (formnr == 0)
            {
                where = "AND View_Query.FORM_FormNr IS NULL";
            }
            else
            {
                where = "AND View_Query.FORM_FormNr=" + formnr;
            }
            int? testerSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr);
            if (testerSettingNr == null)
            {
                testersettingnr = "";
            }
            else
            {
                testersettingnr = "AND View_Query.SAMP_TesterSettingNr=" + testerSettingNr;
            }
            if (maxsamples != null)
            {
                return string.Format(whereformqueryformfilterlimit,
                    maxsamples.Value,
                    limitsamples,
                    methodnr, where, testersettingnr,
                    FormQueryWhereString(formnr, samplenr));
            }
            return string.Format(whereformqueryformfilternolimit, limitsamples,
                                     methodnr, where, testersettingnr,
                                     FormQueryWhereString(formnr, samplenr));
        }

        /// <summary>
        /// Walks the form's fields and uses only those flagged FFLD_Filter. For each one it looks
        /// up the item chosen in the sample and that item's value. A field is skipped when either
        /// lookup is null, so the result may be an empty string.
        /// </summary>
        private string FormQueryWhereString(int formnr, int sampnr)
        {
            string filter = "";
            List<FIELD_Fields> fKeys = GetAllFields().ToList();
            List<FFLD_FormFields> ffk = GetFormFieldsforForm(formnr);
            if (ffk != null)
            {
                foreach (var f in ffk)
                {
                    if (f.FFLD_Filter)
                    {
                        SITM_SampleFieldItems sampleitem =
                            GetSampleItemforSampleNrFieldNr(sampnr, f.FFLD_FieldNr);
                        if (sampleitem != null)
                        {
                            FITM_FieldItems field = GetFieldItem(
                                                        f.FFLD_FieldNr,
                                                         sampleitem.SITM_ItemNr);
                            if (field != null)
                            {
                                // Pads the field number to two digits to form the column name, so
                                // field 7 becomes FormField07.
                                var fields = "FormField" +
                                    string.Format("{0:D2}", f.FFLD_FieldNr);
                                // A value of A'B becomes "(FormField07='A''B')". Each condition is
                                // prefixed with " AND " so it can follow the other conditions.
                                var filterstring = string.Format("({0}='{1}')",
                                                    fields, SqlLiteral(field.FITM_Value));
                                filter += " AND " + filterstring;
                            }
                        }
                    }
                }
            }
            return filter;
        }

        // Escapes a value for use inside a quoted SQL string literal
        private static string SqlLiteral(object value)
        {
            // Formatting through "{0}" turns null into an empty string, and doubling each quote
            // turns O'Neil into O''Neil. The result is only valid inside a single-quoted literal.
            return string.Format("{0}", value).Replace("'", "''");
        }

        private string GetSQLQueryFromWhereClause(string whereClause)
        {
            if (machineParameters.LimitNrofrecords)
            {
                // The inner query takes the TOP Nrofrecords indexes ordered by descending sample
                // number, which keeps the newest-numbered samples. The outer query then returns
                // those rows in ascending sample and measurement order.
                return string.Format("SELECT * FROM MEAS_Measurements WHERE MEAS_Index IN (SELECT TOP {0} MEAS_Index FROM MEAS_Measurements WHERE MEAS_Measurements.MEAS_SampleNr{1} ORDER BY MEAS_SampleNr DESC,MEAS_MeasurementNr) ORDER BY MEAS_SampleNr, MEAS_MeasurementNr",
                    machineParameters.Nrofrecords, whereClause);
            }
            else
            {
                // The where clause is inserted verbatim right after the column name, so it must
                // begin with an operator or an IN subquery.
                return string.Format("SELECT * FROM MEAS_Measurements WHERE MEAS_Measurements.MEAS_SampleNr{0} ORDER BY MEAS_SampleNr, MEAS_MeasurementNr",
                    whereClause);
            }
        }

        public List<MEAS_Measurements> GetMeasurementsForWhereClause(string whereClause)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetMeasurementsForWhereClause"));
            lock (syncObject)
            {
                // A null or empty clause returns null rather than all rows, so callers must handle
                // null.
                if (string.IsNullOrEmpty(whereClause))
                    return null;
                Stopwatch watch = Stopwatch.StartNew();
                // Runs as raw SQL, so any values in the clause must already be escaped, as the
                // filter builders do with SqlLiteral.
                return database.ExecuteStoreQuery<MEAS_Measurements>(
                    GetSQLQueryFromWhereClause(whereClause)
                    ).AsQueryable().ToList();
            }
        }
        
        // return measurements connected to automationnr and positionnr
        public List<MEAS_Measurements> GetMeasurementsForAutomationPosition(int autonr, int posnr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetMeasurementsForAutomationPosition"));
            lock (syncObject)
            {
                // Matches on the automation and position pair alone, so the list can span several
                // samples.
                List<MEAS_Measurements> mlist =
                (from meas in database.MEAS_Measurements
                 where (meas.MEAS_AutomationNr == autonr && meas.MEAS_AutomationPositionNr == posnr)
                 select meas).ToList();
                return mlist;
            }
        }

        // Transfers a single element in a measurement to a new measurement
        // Doesn't read all details from file, so should only use for temporary purposes
        public MEAS_Measurements TransferMeasurement(MEAS_Measurements meas,
                                                                int samplenr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("TransferMeasurement"));
            lock (syncObject)
            {
                try
                {
                    // Set all the details
                    MEAS_Measurements newmeas = new MEAS_Measurements();
                    newmeas.MEAS_MethodHistoryNr = meas.MEAS_MethodHistoryNr;
                    newmeas.MEAS_Percentage = meas.MEAS_Percentage;
                    newmeas.MEAS_Remark = meas.MEAS_Remark;
                    newmeas.MEAS_ResultcodeIndex = meas.MEAS_ResultcodeIndex;
                    newmeas.MEAS_SensorHistoryNr = meas.MEAS_SensorHistoryNr;
                    newmeas.MEAS_StartDate = meas.MEAS_StartDate;
                    newmeas.MEAS_StartTime = meas.MEAS_StartTime;
                    newmeas.MEAS_TesterHistoryNr = meas.MEAS_TesterHistoryNr;
                    newmeas.MEAS_UserHistoryNr = meas.MEAS_UserHistoryNr;
                    newmeas.MEAS_AutomationNr = meas.MEAS_AutomationNr;
                    newmeas.MEAS_AutomationPositionNr =
                        meas.MEAS_AutomationPositionNr;
                    newmeas.MEAS_Disabled = meas.MEAS_Disabled;

                    newmeas.MEAS_EndDate = meas.MEAS_EndDate;
                    newmeas.MEAS_EndTime = meas.MEAS_EndTime;

                    // The new number is one past the last number in the target sample. For
                    // example, if the last is 4, the copy becomes 5.
                    newmeas.MEAS_MeasurementNr =
                        GetLastMeasurementNr(samplenr) + 1;
                    newmeas.MEAS_SampleNr = samplenr;
                    database.AddObject("MEAS_Measurements", newmeas);
                    // Saving here commits the new measurement row before its results are copied
                    // under its sample and measurement numbers.
                    SavePendingChanges();
                    List<MRES_MeasurementResults> results
                        = GetMeasurementResults(meas.MEAS_SampleNr,
                                                              meas.MEAS_MeasurementNr);
                    foreach (MRES_MeasurementResults mres in results)
                    {
                        TransferResult(mres, newmeas.MEAS_SampleNr,
                                       newmeas.MEAS_MeasurementNr);
                    }
                    SavePendingChanges();
                    return newmeas;
                }
                catch (Exception e)
                {
                    // Any exception is handled and null is returned. Nothing here undoes a
                    // measurement row that was already saved.
                    Utils.HandleException(e);
                }
                return null;
            }
        }

        // Get measurements for samplenr
        public List<MEAS_Measurements> GetMeasurementsForSampleNr(
                                                    int samplenr, int? maxrecords)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("GetMeasurementsForSampleNr"));
            lock (syncObject)
            {
                // Without a limit, every measurement of the sample is returned in the order the
                // database gives.
                if (maxrecords == null)
                    return (from meas in database.MEAS_Measurements
                            where (meas.MEAS_SampleNr == samplenr)
                            select meas).ToList();
                else
                {
                    // Takes the newest maxrecords measurements by number, then re-sorts them
                    // ascending. For example, measurements 1 to 10 with maxrecords 3 give 8, 9 and
                    // 10.
                    return (from meas in database.MEAS_Measurements
                            where (meas.MEAS_SampleNr == samplenr)
                            orderby meas.MEAS_SampleNr descending, meas.MEAS_MeasurementNr descending
                            select meas).Take(maxrecords.Value).OrderBy(m => m.MEAS_SampleNr).ThenBy(m => m.MEAS_MeasurementNr).ToList<MEAS_Measurements>();

                }
            }
        }

        // Delete measurement
        // if currentsample is false,
        //    test whether sample should be deleted as well
        public void DeleteMeasurement(MEAS_Measurements measurement, bool currentsample)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("DeleteMeasurement"));
            try
            {
                // Delete measurement file
                string fileName = BaseMeasurement.SuggestPathNameMeasurement(
                    App.MachineParameters.ResultsDir,
                    measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr);
                if (!File.Exists(fileName))
                {
                    // Falls back to the compressed file name when the plain file does not exist.
                    fileName = fileName + ".gz";
                }
                if (File.Exists(fileName))
                {
                    // Resets the attributes to Normal, which clears a read-only flag that could
                    // make File.Delete fail.
                    if ((File.GetAttributes(fileName) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(fileName, FileAttributes.Normal);
                    }
                    File.Delete(fileName);
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }

            lock (syncObject)
            {
                // Delete results from database

                try
                {
                    // Remember the sample, we might have to delete it
                    SAMP_Samples sample = TryGetSampleFromNr(
                        measurement.MEAS_SampleNr);
                    foreach (MRES_MeasurementResults result in
                        GetMeasurementResults(measurement.MEAS_SampleNr,
                                                         measurement.MEAS_MeasurementNr))
                    {
                        // Results are deleted and saved before their measurement is deleted.
                        database.DeleteObject(result);
                    }
                    SavePendingChanges();
                    database.DeleteObject(measurement);
                    // then save immediately,
                    // because else it might affect the updates we do later
                    // it is not a batch
                    SavePendingChanges();
                    // Only when currentsample is false is a sample left with no measurements
                    // deleted as well.
                    if (!currentsample && sample != null)
                    {
                        var meas = (from m in database.MEAS_Measurements
                                    orderby m.MEAS_MeasurementNr descending
                                    where (m.MEAS_SampleNr == sample.SAMP_SampNr)
                                    select m);
                        if (meas != null && meas.Count() == 0)
                        {
                            database.DeleteObject(sample);
                            SavePendingChanges();
                        }
                    }
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
        }

        public void MeasurementSaveDetails(IMeasurement measurement, string directory, int sampleNr, int measurementNr)
        {
            // Instance entry point for the static writer, so callers can use it through the
            // repository object.
            sMeasurementSaveDetails(measurement, directory, sampleNr, measurementNr);
        }


        // Save detailed measurement information
        private static void sMeasurementSaveDetails(IMeasurement measurement, string directory,
            int sampleNr, int measurementNr)
        {
            // The file path is built from App.MachineParameters.ResultsDir and the two numbers.
            string fileName = BaseMeasurement.SuggestPathNameMeasurement(
                App.MachineParameters.ResultsDir,
                sampleNr, measurementNr);
            if (File.Exists(fileName))
            {
                // Any existing file is removed first, so the new write replaces it completely.
                File.Delete(fileName);
            }
            // Writes the measurement as XML with type information under the root "Measurement".
            // Whether the file is compressed depends on the CompressMeasurementFiles setting.
            XmlUtils.XmlWriteWithTypeInfoFile(fileName, "Measurement", measurement as IXmlSerializable,
                                              Settings.Default.CompressMeasurementFiles);
        }

        // Update a measurement's details
        public MEAS_Measurements UpdateMeasurement(IMeasurement measurement,
                                                               int sampleNr, int measNr,
                                                               double corr)
        {
            if (tsDatabaseActivity.TraceVerbose)
                LogSend(Utils45.GetNameOfCallingFunction("UpdateMeasurement"));
            lock (syncObject)
            {
                // The existing row is looked up by its sample and measurement numbers. The results
                // and date and time from the in-memory measurement are then written onto that row.
                MEAS_Measurements meas = GetMeasurement(sampleNr, measNr);
                // Delete previous results
                SaveMeasurementResults(measurement, meas, corr, true);
                // Update date and time too
                SaveMeasurementDateTime(measurement, meas);
                return meas;
            }
        }
    }
}
