using System.Collections.Generic;
using System.Linq;

namespace WELRORA.Statistics {
    /// <summary>
    /// Statistics over the statistics of several samples (or groups, or gradings): the counts are
    /// summed, Avg is the mean of their averages, Min and Max are the extremes of their Min and
    /// Max, StandardDev is the mean of their standard deviations (s-bar, the spread within a
    /// sample that Cpk uses), Median and Histogram are of their averages, and the control limits
    /// are those of a sample average: Avg ± k * s-bar/√(values per sample).
    /// </summary>
    public class StatisticsOverStatistics : GeneralStatistics {
        private readonly List<GeneralStatistics> _statistics;

        private StatisticsOverStatistics(IEnumerable<GeneralStatistics> statistics) {
            _statistics = statistics.Where(s => s != null).ToList();
        }

        /// <summary>
        /// Number of values (enabled observations) in all statistics together.
        /// </summary>
        public int nMeasurements { get; private set; }

        /// <summary>
        /// Built from the figures the statistics hold, so those must be calculated first.
        /// </summary>
        public static StatisticsOverStatistics FromStatistics(IEnumerable<GeneralStatistics> statistics) {
            StatisticsOverStatistics osta = new StatisticsOverStatistics(statistics);
            osta.CalculateStatistics();
            return osta;
        }

        public override void CalculateStatistics() {
            N = _statistics.Sum(s => s.N);
            D = _statistics.Sum(s => s.D);
            F = _statistics.Sum(s => s.F);
            P = _statistics.Sum(s => s.P);
            List<GeneralStatistics> withValues = _statistics.Where(s => s.P + s.F > 0).ToList();
            nMeasurements = withValues.Sum(s => s.P + s.F);
            List<double> sdvs = withValues.Where(s => s.StandardDev.HasValue).Select(s => s.StandardDev.Value).ToList();
            SetFigures(withValues.Select(s => s.Avg).ToList(),
                       withValues.Count > 0 ? withValues.Min(s => s.Min) : 0,
                       withValues.Count > 0 ? withValues.Max(s => s.Max) : 0,
                       sdvs.Count > 0 ? sdvs.Average() : (double?)null,
                       withValues.Count > 0 ? (double)nMeasurements / withValues.Count : 0);
        }
    }
}
