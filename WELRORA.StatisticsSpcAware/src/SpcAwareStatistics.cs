using WELRORA.CondorSigma;
using WELRORA.Statistics;

namespace WELRORA.StatisticsSpcAware
{
    /// <summary>
    /// Statistics of test results that also keep the comparison value of each observation (e.g.
    /// the reference weight of a GR&amp;R sample), whose average gives the limits in GR&amp;R mode,
    /// and take the results with the method's SPC warnings.
    /// </summary>
    public class SpcAwareStatistics : GeneralStatistics
    {
        private double _sumCompValues;
        private int _nCompValues;

        /// <summary>
        /// Average of the comparison values of the observations that count (0 without any).
        /// </summary>
        public double AvgCompValue
        {
            get { return _nCompValues > 0 ? _sumCompValues / _nCompValues : 0; }
        }

        /// <summary>
        /// Adds an observation with its comparison value, or with ENStatisticModes.Del removes it
        /// again (see GeneralStatistics.AddorDelWeighted). fail has been decided from the SPC
        /// warnings (spcWarnings, those of the method) by the caller. Views are told of the new
        /// counts at once; the figures follow with CalculateStatistics.
        /// </summary>
        public void AddorDelWeighted(double value, double comparer, bool disabled, bool fail, ENStatisticModes mode, SPCWarnings spcWarnings)
        {
            int n = N;
            AddorDelWeighted(value, disabled, fail, mode, true);
            if (disabled || N == n)
            {
                return;
            }

            int sign = mode == ENStatisticModes.Del ? -1 : 1;
            _sumCompValues += sign * comparer;
            _nCompValues += sign;
        }

        /// <summary>
        /// GeneralStatistics.EnableObservation, for a result judged with spcWarnings.
        /// </summary>
        public void EnableObservation(double value, bool fail, SPCWarnings spcWarnings)
        {
            EnableObservation(value, fail);
        }

        /// <summary>
        /// GeneralStatistics.DisableObservation, for a result judged with spcWarnings.
        /// </summary>
        public void DisableObservation(double value, bool fail, SPCWarnings spcWarnings)
        {
            DisableObservation(value, fail);
        }

        /// <summary>
        /// True when value lies beyond limit in the direction of comparer, e.g. 5 Larger 3.
        /// </summary>
        public static bool CompareByUsingENComparer(double value, double limit, ENComparers comparer)
        {
            switch (comparer)
            {
                case ENComparers.Smaller: return value < limit;
                case ENComparers.SmallerOrEqual: return value <= limit;
                case ENComparers.Larger: return value > limit;
                case ENComparers.LargerOrEqual: return value >= limit;
                default: return false;
            }
        }
    }
}
