/*
 * Holds the sample part of the data repository: it looks up, reopens and deletes samples, purges
 * old samples and their result files, reads sample dates and field values, and builds a template
 * record of every exportable key. All database work goes through the shared `_dataContext` inside
 * `lock (syncObject)`, so the one Entity Framework context is used by one thread at a time. Most
 * methods first log their caller when the `tsDatabaseActivity` trace switch allows it. Deleting
 * always runs bottom-up: results, then the measurement, then the sample, with a save after each
 * step. Defining TRACE here keeps the `Trace.WriteLine` calls below compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using WELRORA.UtilsManaged45;
using System.IO;
using System.Windows;
using WELRORA.UtilsManaged;
using SAMP_Samples = WELRORA.SPCDatabase.SAMP_Samples;
using SITM_SampleFieldItems = WELRORA.SPCDatabase.SITM_SampleFieldItems;
using MEAS_Measurements = WELRORA.SPCDatabase.MEAS_Measurements;
using System.ComponentModel;
using WELRORA.SharedClasses;
using MHIS_MethodHistory = WELRORA.SPCDatabase.MHIS_MethodHistory;
using MRES_MeasurementResults = WELRORA.SPCDatabase.MRES_MeasurementResults;
using System.Security.Cryptography;
using WELRORA.SPCDatabase;
using System.Xml.Serialization;
using UtilsSQLServer;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using STTE_SampleStates = WELRORA.SPCDatabase.STTE_SampleStates;
using SampState = WELRORA.SPCDatabase.STST_SampleStateTypes;
using MeasState = WELRORA.SPCDatabase.MSTF_MeasurementStateTypes;
using WELRORA.SigmaInterfaces;

#pragma warning disable 67

namespace WELRORA.CondorSigma
{
    public partial class DataRepository : IDataRepository, ISPCDataProviderInterface, ISupportsGetOverView,
        ILookupResultCodesService, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Joins each sample to its method history row, keeps those whose history belongs to
        /// `methodnr`, and takes the highest sample number. "Latest" therefore means the largest
        /// `SAMP_SampNr`, not the newest date. Returns null when the method has no samples.
        /// </summary>
        public SAMP_Samples GetLatestSampleforMethod(int methodnr)
        {
            // The null check lets the repository run without a configured trace switch. The method
            // name is logged only at verbose level.
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetLatestSampleforMethod)));
            }

            // `ObjectContext` is not thread-safe, so every query and save on `_dataContext` is
            // serialised on `syncObject`.
            lock (syncObject)
            {
                var query = from samp in _dataContext.SAMP_Samples
                            join mhis in _dataContext.MHIS_MethodHistory on samp.SAMP_MethodHistoryNr equals mhis
                                .MHIS_MethodHistoryNr
                            orderby samp.SAMP_SampNr descending
                            where mhis.MHIS_MethodNr == methodnr
                            select samp;

                // `FirstOrDefault` runs the deferred query here, while the lock is still held.
                // Returning `query` itself would run it later, outside the lock.
                return query.FirstOrDefault();
            }
        }

        /// <summary>
        /// Exposes the concrete lookup through the `ISPCSample` interface by passing all three
        /// arguments on unchanged.
        /// </summary>
        public ISPCSample GetLatestOpenSPCSampleforMethodandForm(int methodnr, int formnr, string testerSerialNr)
        {
            return GetLatestOpenSampleforMethodandForm(methodnr, formnr, testerSerialNr);
        }

        /// <summary>
        /// Interface adapter that forwards both serial numbers to `GetLatestSampleforGRR`.
        /// </summary>
        public ISPCSample GetLatestSPCSampleforGRR(string sensorSerialnumber, string testerSerialNr)
        {
            return GetLatestSampleforGRR(sensorSerialnumber, testerSerialNr);
        }

        /// <summary>
        /// Interface adapter that forwards both serial numbers to `GetLatestOpenSampleforGRR`.
        /// </summary>
        public ISPCSample GetLatestOpenSPCSampleforGRR(string sensorSerialnumber, string testerSerialNr)
        {
            return GetLatestOpenSampleforGRR(sensorSerialnumber, testerSerialNr);
        }

        /// <summary>
        /// Returns the sample with exactly this number, or null when none exists.
        /// </summary>
        public SAMP_Samples TryGetSampleFromNr(int samplenr)
        {
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(TryGetSampleFromNr)));
            }

            lock (syncObject)
            {
                return _dataContext.SAMP_Samples.Where(samp => samp.SAMP_SampNr == samplenr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Removes a sample together with everything under it. For each measurement, its results
        /// are deleted and saved, then the measurement is deleted and saved. The sample itself is
        /// deleted last, so no save removes a row while rows that refer to it are still present.
        /// </summary>
        public void DeleteSample(SAMP_Samples sample)
        {
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(DeleteSample)));
            }

            lock (syncObject)
            {
                IEnumerable<MEAS_Measurements> measurements = GetMeasurementsForSampleNr(sample.SAMP_SampNr);
                foreach (var m in measurements)
                {
                    // Results are found by the pair of sample number and measurement number, so
                    // only this measurement's results are removed.
                    IEnumerable<MRES_MeasurementResults> results = GetMeasurementResults(m.MEAS_SampleNr, m.MEAS_MeasurementNr);

                    foreach (var r in results)
                    {
                        _dataContext.DeleteObject(r);
                    }
                    // Saving here commits the results before their parent measurement is marked
                    // for deletion.
                    SavePendingChanges();
                    _dataContext.DeleteObject(m);
                    SavePendingChanges();
                }
                // The sample is deleted only after every one of its measurements has been removed
                // and saved.
                _dataContext.DeleteObject(sample);
                SavePendingChanges();
            }
        }

        /// <summary>
        /// Reopens a sample by clearing its end date and time; a null end marks the sample as not
        /// closed. Only `SAMP_Samples` instances are handled; any other `ISPCSample` implementation
        /// is left unchanged without error.
        /// </summary>
        public void OpenSPCSample(ISPCSample sample)
        {
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(OpenSPCSample)));
            }

            lock (syncObject)
            {
                SAMP_Samples samp = sample as SAMP_Samples;
                if (samp != null)
                {
                    samp.SAMP_EndDate = null;
                    samp.SAMP_EndTime = null;
                    SavePendingChanges();
                    // The sample is notified only after the save has gone through, so it refreshes
                    // from the stored open state.
                    sample.UpdateAfterOpenOrCloseSample();
                }
            }
        }

        /// <summary>
        /// Purges every sample that has a measurement which ended before `date`. Each sample's rows
        /// are deleted from the database, then its files are deleted from the results directory.
        /// </summary>
        public void SampleMaintenance(DateTimeOffset date)
        {
            int intdate = 0, inttime = 0;

            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceVerbose)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(SampleMaintenance)));
            }

            // Converts the cutoff to the integer date form used by `MEAS_EndDate`. Only the date
            // part is used in the filter below, so the time of day has no effect on which samples
            // match.
            DateTimeConversions.DateTimeOffsettoIntDateIntTime(date, ref intdate, ref inttime);

            Trace.WriteLine($"Maintenance delete for samples with measurements older than: {date.Date.ToString("yyyy-MM-dd HH:mm:ss")}");

            lock (syncObject)
            {
                try
                {
                    var query = from samp in _dataContext.SAMP_Samples
                                join meas in _dataContext.MEAS_Measurements on samp.SAMP_SampNr equals meas
                                    .MEAS_SampleNr
                                where meas.MEAS_EndDate < intdate
                                select samp;

                    // `Count` runs a separate query over the join rows, before `Distinct`. For
                    // example, one sample with three old measurements adds 3 to the logged number,
                    // although only one sample is deleted.
                    Trace.WriteLine($"{query.Count()} samples will be deleted");

                    // Each sample is deleted and saved together with its measurements and results
                    // before its result files are removed. The join returns a sample once per old
                    // measurement, so the list is made distinct and read in full before saving.
                    foreach (SAMP_Samples s in query.Distinct().ToList())
                    {

                        // `DeleteSample` takes `syncObject` again. C# `lock` is re-entrant for the
                        // same thread, so this does not deadlock.
                        DeleteSample(s);

                        // The returned pattern is used as a `Directory.GetFiles` search pattern
                        // inside the results directory.
                        var pattern = DeletePatternSample(s.SAMP_SampNr);

                        foreach (var fileDelete in Directory.GetFiles(machineParameters.ResultsDir, pattern))
                        {
                            // `File.Delete` fails on read-only files. Any file that does not carry
                            // exactly the Normal attribute is reset to Normal first.
                            if ((File.GetAttributes(fileDelete) & FileAttributes.Normal) != FileAttributes.Normal)
                            {
                                File.SetAttributes(fileDelete, FileAttributes.Normal);
                            }

                            File.Delete(fileDelete);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any database or file error ends the whole purge. Samples already handled
                    // stay deleted, because each one was saved on its own.
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Returns the start and end dates and times of one sample as nullable integers.
        /// </summary>
        public void TryGetDatesandTimesfromSampleNr(int sample_nr, out int? strdate, out int? strtime, out int? enddate, out int? endtime)
        {
            if (tsDatabaseActivity.TraceInfo)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(TryGetDatesandTimesfromSampleNr)));
            }

            lock (syncObject)
            {
                // The outputs are set to null before the `try`, so they are definitely assigned.
                // They stay null when the sample does not exist or a query throws.
                strdate = null;
                strtime = null;
                enddate = null;
                endtime = null;
                try
                {
                    // Each of the four values is read with its own query, so one call makes four
                    // round trips. `FirstOrDefault` on a nullable column yields null when no row
                    // matches.
                    var stdate = from samp in _dataContext.SAMP_Samples
                                 where samp.SAMP_SampNr == sample_nr
                                 select samp.SAMP_StartDate;
                    strdate = stdate.FirstOrDefault();

                    var eddate = from samp in _dataContext.SAMP_Samples
                                 where samp.SAMP_SampNr == sample_nr
                                 select samp.SAMP_EndDate;
                    enddate = eddate.FirstOrDefault();

                    var sttime = from samp in _dataContext.SAMP_Samples
                                 where samp.SAMP_SampNr == sample_nr
                                 select samp.SAMP_StartTime;
                    strtime = sttime.FirstOrDefault();

                    var edtime = from samp in _dataContext.SAMP_Samples
                                 where samp.SAMP_SampNr == sample_nr
                                 select samp.SAMP_EndTime;
                    endtime = edtime.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        public SITM_SampleFieldItems GetSampleItemforSampleNrFieldNr(int samplenr, int fieldnr)
        {
            if (tsDatabaseActivity.TraceInfo)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(GetSampleItemforSampleNrFieldNr)));
            }

            lock (syncObject)
            {
                // Returns the single item for this sample-and-field pair, or null when that field
                // was never filled in for the sample.
                return _dataContext.SITM_SampleFieldItems.Where(sitm => sitm.SITM_SampleNr == samplenr && sitm.SITM_FieldNr == fieldnr).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the field values of one sample as sample number, then field number, then value.
        /// For example, view rows (5, 1, "A") and (5, 2, "B") give {5: {1: "A", 2: "B"}}. Because
        /// the rows are filtered by `sampleNr`, the outer dictionary holds at most that one key.
        /// </summary>
        public Dictionary<int, Dictionary<int, string>> GetSampleFieldValuesAsDictionary(int sampleNr)
        {
            Dictionary<int, Dictionary<int, string>> dictionary = null;

            // Findout how many fields do we have
            GetMaxFieldNr();

            List<View_FIELD_FITM_SITM> sampleValues = null;

            lock (syncObject)
            {
                // `ToList` reads all rows while the lock is held, so the loop below works on a
                // local copy without the lock.
                sampleValues = _dataContext.View_FIELD_FITM_SITM.Where(sitm => sitm.SITM_SampleNr == sampleNr).ToList();
            }

            if (sampleValues != null)
            {
                dictionary = new Dictionary<int, Dictionary<int, string>>();

                foreach (var vitm in sampleValues)
                {
                    if (vitm != null)
                    {
                        Dictionary<int, string> fitmValue = new Dictionary<int, string>();

                        // The first row for the sample creates the inner dictionary; later rows
                        // add to it. `Add` throws if the view returns two rows with the same field
                        // number for this sample.
                        if (!dictionary.TryGetValue(vitm.SITM_SampleNr, out fitmValue))
                        {
                            fitmValue = new Dictionary<int, string>();
                            fitmValue.Add(vitm.SITM_FieldNr, vitm.FITM_Value);
                            dictionary.Add(vitm.SITM_SampleNr, fitmValue);
                        }
                        else
                        {
                            fitmValue.Add(vitm.SITM_FieldNr, vitm.FITM_Value);
                        }
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Builds a template record that lists every key an exported data row can carry, each with
        /// a default or placeholder value. The record is made of fixed sample and measurement keys,
        /// nine result keys for each `TestResultType` name, and three keys for each database field.
        /// </summary>
        public Dictionary<string, object> ExportDataStructureDefinition()
        {
            if (tsDatabaseActivity != null && tsDatabaseActivity.TraceInfo)
            {
                LogSend(Utils45.GetNameOfCallingFunction(nameof(ExportDataStructureDefinition)));
            }          

            // With no latest method history number, the cached latest-method values are reset to 0
            // or null.
            if (!latestmethodHystoryNr.HasValue)
            {
                latestMethodNr = 0;
                latestMethod = null;

                latestmethodname = null;
                latestmethodOrderNr = null;
                latestmethodtype = null;
            }

            // The date values are `DateTimeOffset.Now`, taken at the time of the call. The
            // software version comes from the entry assembly.
            Dictionary<string, object> dataRecord = new Dictionary<string, object>
                {
                    // Sample
                    {"Sample_SoftwareVersion", Assembly.GetEntryAssembly().GetName().Version.ToString()},
                    {"Sample_Nr", 0},
                    {"Sample_StartDateTime", DateTimeOffset.Now},
                    {"Sample_EndDateTime", DateTimeOffset.Now},
                    {"Sample_UserNr", null},
                    {"Sample_UserName", "welrora"},
                    {"Sample_UserGroup", "serviceengineer"},
                    {"Sample_FormNr", 0},
                    {"Sample_FormName", "none"},
                    {"Sample_Remark", null },
                    {"Sample_Comparison", null},
                    {"Sample_AutoPrint", false},
                    {"Sample_Passed", 0},
                    {"Sample_Failed", 0},
                    {"Sample_Status", string.Empty},
                    // Measurement
                    {"Meas_SeqNr", 0},
                    {"Meas_Counter", 0},
                    {"Meas_StartDateTime", DateTimeOffset.Now},
                    {"Meas_EndDateTime", DateTimeOffset.Now},
                    {"Meas_TestTime", null},
                    {"Meas_MethodNr", 0},
                    {"Meas_MethodOrderNr", 0},
                    {"Meas_MethodHistoryNr", 0},
                    {"Meas_MethodName", "none"},
                    {"Meas_MethodType", "unknown"},
                    {"Meas_MethodTestSpeed", 0},
                    {"Meas_MethodTestDistance", 0},
                    {"Meas_MethodTouchdownForce", null},
                    {"Meas_MethodTouchdownDistance", null},
                    {"Meas_MethodTouchdownSpeed", null},
                    {"Meas_MethodShearheight", null},
                    {"Meas_MethodFallbackForce", null},
                    {"Meas_MethodOvertravelSpeed", null},
                    {"Meas_MethodOvertravelDistance", null},
                    {"Meas_MethodPressureParameters", null},
                    {"Meas_MethodSlopeParameters", null},
                    {"Meas_MethodGraphSettings", null},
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
                    {"Meas_Remark", null },
                    {"Meas_Designation", null},
                    {"Meas_MatrixLocation", null},
                    {"Meas_Disabled", false},
                    {"Meas_AutomationNr", 0},
                    {"Meas_AutomationName", null},
                    {"Meas_ResultcodeNr", (byte)0},
                    {"Meas_AutomationRemark", null},
                    {"Meas_ResultcodeIndexNr", 0},
                    {"Meas_ResultcodeGroupNr", 0},
                    {"Meas_ResultcodeName", 0},
                    {"Meas_ResultcodeGroupName",  0},
                    {"Meas_ResultcodePercentage", null},
                    {"Meas_ResultcodeAction", 0},
                    {"Meas_AllowedNrTests", 0},
                    {"Meas_CurrentNrTests", null},
                    {"Meas_XPos", 0},
                    {"Meas_YPos", 0},
                    {"Meas_ZPos", 0},
                    {"Meas_PPos", 0},
                    {"Meas_ReIXPos", 0},
                    {"Meas_ReIYPos", 0},
                    {"Meas_ReIZPos", 0},
                    {"Meas_ReIPPos", 0},
                };

            // Export all fields
            foreach (string testResultType in Enum.GetNames(typeof(TestResultType)))
            {
                // For a `TestResultType` named N, this adds `Result_CorrelationN`, `Result_N` and
                // `Result_PassFailN`, followed by the six limit keys `Result_N_LFL` through
                // `Result_N_UCL`. Enum names are unique, so these `Add` calls cannot collide with
                // one another.
                dataRecord.Add("Result_Correlation" + testResultType, 1.0);
                dataRecord.Add("Result_" + testResultType, null);
                dataRecord.Add("Result_PassFail" + testResultType, true);

                dataRecord.Add("Result_" + testResultType + "_LFL", true);
                dataRecord.Add("Result_" + testResultType + "_UFL", true);

                dataRecord.Add("Result_" + testResultType + "_LSL", true);
                dataRecord.Add("Result_" + testResultType + "_USL", true);

                dataRecord.Add("Result_" + testResultType + "_LCL", true);
                dataRecord.Add("Result_" + testResultType + "_UCL", true);
            }

            // Added after the per-type result keys, so it follows them in the record.
            dataRecord.Add("Meas_GlobalFail", false);

            lock (syncObject)
            {
                // The null-conditional access means a missing context yields a record without any
                // field keys, instead of an exception. Enumerating the set runs the database query
                // inside the lock.
                ObjectSet<FIELD_Fields> fields = _dataContext?.FIELD_Fields;

                if (fields != null)
                {
                    foreach (FIELD_Fields field in fields)
                    {
                        // Technically, Field_ and FieldItemNr_ SHOUDL be identical but it is not always the case, thus use two keys.
                        string fitmValueKey = "Field_" + field.FIELD_Name;
                        string fitmNrKey = "FieldItemNr_" + field.FIELD_Name;
                        string fitmOrderKey = "FieldOrderNr_" + field.FIELD_Name;

                        // Each key is added only if it is not there yet. When two fields share a
                        // name, the first one wins and the second adds nothing, so every key
                        // appears once.
                        if (!dataRecord.TryGetValue(fitmValueKey, out var unUsed))
                        {
                            dataRecord.Add(fitmValueKey, null);
                        }

                        if (!dataRecord.TryGetValue(fitmNrKey, out unUsed))
                        {
                            dataRecord.Add(fitmNrKey, null);
                        }

                        if (!dataRecord.TryGetValue(fitmOrderKey, out unUsed))
                        {
                            dataRecord.Add(fitmOrderKey, null);
                        }
                    }
                }
            }

            return dataRecord;
        }
    }
}
