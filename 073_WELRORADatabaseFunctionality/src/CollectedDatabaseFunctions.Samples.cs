/*
 * Finds samples and their measurements for the test screen. Every public member goes through
 * SamplesForMethodandForm or SamplesForGrr, which build a query under syncObject. NewestSamples
 * then applies the tester filter, the open-only filter, newest-first order and the count limit,
 * and the Latest getters keep the first row. The SPC getters pass the samples on to
 * MeasurementsOfSamples, which loads their measurements under the same lock.
 */
using System.Collections.Generic;
using System.Linq;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;

namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// The samples and measurements the test screen shows: those of a method and form, and the GRR
    /// samples of a sensor (samples without a method, made for the sensor). A sample is open while
    /// it has no end date. An unknown tester serial number filters on no tester.
    /// </summary>
    public partial class CollectedDatabaseFunctions
    {
        /// <summary>
        /// Returns the newest matching sample, or null when none match.
        /// </summary>
        public SAMP_Samples GetLatestSampleforMethodandForm(int methodnr, int formnr, string testerSerialNr)
        {
            return SamplesForMethodandForm(methodnr, formnr, testerSerialNr, false, 1).FirstOrDefault();
        }

        /// <summary>
        /// The same search, limited to samples with no end date.
        /// </summary>
        public SAMP_Samples GetLatestOpenSampleforMethodandForm(int methodnr, int formnr, string testerSerialNr)
        {
            return SamplesForMethodandForm(methodnr, formnr, testerSerialNr, true, 1).FirstOrDefault();
        }

        public SAMP_Samples GetLatestSampleforGRR(string sensorSerialnumber, string testerSerialNr)
        {
            return SamplesForGrr(sensorSerialnumber, testerSerialNr, false, 1).FirstOrDefault();
        }

        public SAMP_Samples GetLatestOpenSampleforGRR(string sensorSerialnumber, string testerSerialNr)
        {
            return SamplesForGrr(sensorSerialnumber, testerSerialNr, true, 1).FirstOrDefault();
        }

        /// <summary>
        /// Samples come back newest first and measurements in ascending sample number. A null
        /// maxsamples returns every sample, and all measurements of the kept samples are loaded.
        /// </summary>
        public void GetSPCMeasurementsForMethodForm(int methodnr, int formnr, string testerfilter, int? maxsamples, IList<string> matrixPostfix, out IList<ISPCMeasurement> measurements, out IList<ISPCSample> samples)
        {
            var found = SamplesForMethodandForm(methodnr, formnr, testerfilter, false, maxsamples);
            samples = found.Cast<ISPCSample>().ToList();
            measurements = MeasurementsOfSamples(found, matrixPostfix);
        }

        public void GetSPCMeasurementsForGrr(string testerSerialNumber, string sensorSerialNumber, int? maxsamples, out IList<ISPCMeasurement> measurements, out IList<ISPCSample> samples)
        {
            var found = SamplesForGrr(sensorSerialNumber, testerSerialNumber, false, maxsamples);
            samples = found.Cast<ISPCSample>().ToList();
            // GRR measurements are never filtered by matrix location.
            measurements = MeasurementsOfSamples(found, null);
        }

        /// <summary>The newest samples (highest number first) of the method and form.</summary>
        private List<SAMP_Samples> SamplesForMethodandForm(int methodnr, int formnr, string testerSerialNr, bool openOnly, int? maxsamples)
        {
            // syncObject serialises use of the shared _dataContext. The query only runs inside
            // NewestSamples, still under this lock.
            lock (syncObject)
            {
                var query = from samp in _dataContext.SAMP_Samples
                            join mhis in _dataContext.MHIS_MethodHistory on samp.SAMP_MethodHistoryNr equals mhis.MHIS_MethodHistoryNr
                            where mhis.MHIS_MethodNr == methodnr && samp.SAMP_FormNr == formnr
                            select samp;
                return NewestSamples(query, testerSerialNr, openOnly, maxsamples);
            }
        }

        /// <summary>The newest GRR samples (no method) of the sensor.</summary>
        private List<SAMP_Samples> SamplesForGrr(string sensorSerialnumber, string testerSerialNr, bool openOnly, int? maxsamples)
        {
            lock (syncObject)
            {
                var query = from samp in _dataContext.SAMP_Samples
                            join shis in _dataContext.SHIS_SensorSettingHistory on samp.SAMP_SensorHistoryNr equals shis.SHIS_SensorHistoryNr
                            where samp.SAMP_MethodHistoryNr == null && shis.SHIS_SensorSerialNr == sensorSerialnumber
                            select samp;
                return NewestSamples(query, testerSerialNr, openOnly, maxsamples);
            }
        }

        private List<SAMP_Samples> NewestSamples(IQueryable<SAMP_Samples> query, string testerSerialNr, bool openOnly, int? maxsamples)
        {
            // A null or empty serial skips the lookup. This runs while the caller holds
            // syncObject.
            int? testerSettingNr = string.IsNullOrEmpty(testerSerialNr) ? null : TryGetTesterSettingNrFromSerialNr(testerSerialNr);
            if (testerSettingNr.HasValue)
            {
                query = query.Where(samp => samp.SAMP_TesterSettingNr == testerSettingNr.Value);
            }
            if (openOnly)
            {
                query = query.Where(samp => samp.SAMP_EndDate == null);
            }
            // Descending sample numbers put the newest first, so Take keeps the newest: with
            // samples 10 to 14 and maxsamples 3, the result is 14, 13, 12.
            query = query.OrderByDescending(samp => samp.SAMP_SampNr);
            if (maxsamples.HasValue)
            {
                // A maxsamples of 0 yields an empty list.
                query = query.Take(maxsamples.Value);
            }
            return query.ToList();
        }

        /// <summary>
        /// The measurements of the samples in order, with their results and result code; with
        /// postfixes, only those whose matrix location ends with one of them.
        /// </summary>
        private IList<ISPCMeasurement> MeasurementsOfSamples(List<SAMP_Samples> samples, IList<string> matrixPostfix)
        {
            // The sample numbers are copied to a list so that Contains becomes a set test in the
            // query. No samples means no measurements.
            var sampleNrs = samples.Select(samp => samp.SAMP_SampNr).ToList();
            lock (syncObject)
            {
                var found = _dataContext.MEAS_Measurements
                    .Where(meas => sampleNrs.Contains(meas.MEAS_SampleNr))
                    .OrderBy(meas => meas.MEAS_SampleNr).ThenBy(meas => meas.MEAS_MeasurementNr)
                    .ToList();
                // The postfix filter runs in memory on the loaded rows, and measurements without a
                // matrix location are dropped. With the postfix "_A1", "X3_A1" is kept and "X3_B1"
                // is not.
                if (matrixPostfix != null && matrixPostfix.Count > 0)
                {
                    found = found.Where(meas => meas.MEAS_MatrixLocationsIdentifier != null && matrixPostfix.Any(postfix => meas.MEAS_MatrixLocationsIdentifier.EndsWith(postfix))).ToList();
                }
                foreach (var meas in found)
                {
                    // Data is loaded only for measurements that passed the filter.
                    LoadMeasurementData(meas);
                }
                // Returned as a new list typed by the interface.
                return found.ToList<ISPCMeasurement>();
            }
        }
    }
}
