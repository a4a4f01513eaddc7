namespace WELRORA.DynamicCalibrationEvaluator
{
    public partial class GenericDigitalFilter
    {
        /// <summary>
        /// Filters the signal with the difference equation of the coefficients (as MATLAB's
        /// filter(b, a, x), with zero initial state):
        /// a[0]·y[n] = Σ b[k]·x[n−k] − Σ(k≥1) a[k]·y[n−k]. Without denominator coefficients the
        /// filter is an FIR filter (a[0] = 1).
        /// </summary>
        public double[] Apply(double[] source)
        {
            var result = new double[source.Length];
            double a0 = denominator != null && denominator.Count > 0 ? denominator[0] : 1.0;
            for (int n = 0; n < source.Length; ++n)
            {
                double sum = 0.0;
                for (int k = 0; k < numerator.Count && k <= n; ++k)
                    sum += numerator[k] * source[n - k];
                if (denominator != null)
                {
                    for (int k = 1; k < denominator.Count && k <= n; ++k)
                        sum -= denominator[k] * result[n - k];
                }
                result[n] = sum / a0;
            }
            return result;
        }
    }
}
