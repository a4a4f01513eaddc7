/*
 * ApplyFirstFilter runs rdf with d as denominator and c as numerator; ApplySecondFilter does the
 * same between DspFilters.swapOverwrite calls on input and result.
 */
namespace WELRORA.Dsp
{
    public static class GeneralFiltFilt
    {
        public static double[] ApplyFirstFilter(double[] x, double[] c, double[] d)
        {
            double[] result = DspFilters2.rdf(x, d, c);
            return result;
        }

        public static double[] ApplySecondFilter(double[] x, double[] c, double[] d)
        {
            double[] result = DspFilters2.rdf(DspFilters.swapOverwrite(x), d, c);
            return DspFilters.swapOverwrite(result);
        }
    }
}
