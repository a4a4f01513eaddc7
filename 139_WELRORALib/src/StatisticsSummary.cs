/*
 * Combines per-sample statistics into one summary: it sums the counts, tracks the overall minimum
 * and maximum, and averages the sample means, ranges and standard deviations. ToString prints the
 * values with invariant culture and two decimals.
 */
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace WELRORA.Lib {
    public class StatisticsSummary {
        public int nSamples;
        public int totalMeasurements;
        public int totalfail;
        public int totaldisabled;
        public double min;
        public double max;
        public double XavgAvg;
        public double Ravg;
        public double Savg;
        public double AvgMeasurementsPerSample;

        /// <summary>
        /// min and max start at opposite extremes so the first sample's values always replace them.
        /// </summary>
        public StatisticsSummary()
        {
            min = double.MaxValue;
            max = double.MinValue;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "#samples = {0}", nSamples));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "#measurements = {0}", totalMeasurements));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "#fail = {0}", totalfail));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "#disabled = {0}", totaldisabled));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "min = {0:F2}", min));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "max = {0:F2}", max));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "range = {0:F2}", max - min));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "XavgAvg = {0:F2}", XavgAvg));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Ravg = {0:F2}", Ravg));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Savg = {0:F2}", Savg));
            return sb.ToString();
        }

        /// <summary>
        /// Null or empty input returns null, so the divisions by Count never see zero. Example:
        /// samples with Avg 10 and 20, Min/Max 8/12 and 18/25 give XavgAvg 15, Ravg (4+7)/2 = 5.5,
        /// min 8 and max 25.
        /// </summary>
        public static StatisticsSummary CalculateStatistics(ICollection<SampleWithStatistics> samples)
        {
            if (samples == null) return null;
            if (samples.Count == 0) return null;

            StatisticsSummary s = new StatisticsSummary();
            double Xavg = 0, S2avg = 0, Ravg = 0;
            foreach (SampleWithStatistics ss in samples)
            {
                Xavg += ss.Avg;
                s.totalMeasurements += ss.Tot;
                Ravg += ss.Max - ss.Min;
                // Standard deviations are averaged as they are, not as variances.
                S2avg += ss.StdDev;
                s.totalfail += ss.Fai;
                s.totaldisabled += ss.Dis;
                if (s.min > ss.Min) s.min = ss.Min;
                if (s.max < ss.Max) s.max = ss.Max;
            }
            s.nSamples = samples.Count;
            s.XavgAvg = Xavg / samples.Count;
            // The casts avoid integer division: 7 measurements over 2 samples give 3.5, not 3.
            s.AvgMeasurementsPerSample = (double)s.totalMeasurements / (double)samples.Count;
            s.Ravg = Ravg / samples.Count;
            s.Savg = S2avg / samples.Count;

            return s;
        }
    }
}
