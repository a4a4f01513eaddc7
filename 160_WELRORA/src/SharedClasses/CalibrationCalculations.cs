using MathNet.Numerics.RootFinding;
using System;

namespace WELRORA.SharedClasses
{
    public static class CalibrationCalculations
    {
        /// <summary>
        /// Calculates Force values from ADCounts using the given polynomal values
        /// </summary>
        /// <param name="adcounts">AD converter output value</param>
        /// <param name="f0">Y Axis intercept</param>
        /// <returns>Force, in Newton, given the Newton to ADCounts polynomal function</returns>
        public static double PolynomalFromADCountsToForceInNewton(double adcounts, double f0, double f1, double f2, double f3)
        {
            // When f2 and f3 are zero this is the linear case; otherwise Horner form, e.g.
            // f0=1,f1=2,f2=3,f3=0, x=2 gives 17.
            return (f2 == 0 && f3 == 0) ? (f1 * adcounts) + f0 : (((f3 * adcounts) + f2) * adcounts + f1) * adcounts + f0;
        }

        /// <summary>
        /// Calculates ADCounts values from Force using the given polynomal values
        /// </summary>
        /// <param name="force">Force, in Newton, to convert to ADCounts</param>
        /// <param name="f0">Y Axis intercept</param>
        /// <returns>AD converter output value, given the ADCounts to Newton polynomal function</returns>
        public static double PolynomalFromForceInNewtonToADCounts(double force, double f0, double f1, double f2, double f3)
        {
            // Inverse of the forward polynomial; returns NaN when no usable real root exists.
            if (f3 == 0)
            {
                // No square power, A1x + A0 = y.
                if (f2 == 0)
                {
                    // Linear inverse; f1 of zero yields infinity or NaN rather than an exception.
                    return (force - f0) / f1;
                }

                // With square power, Ax^2 = y.
                // Since we have two possible roots, and we know that we only want the positive one
                // we will first try to get that positive one and then go towards negative roots
                if ((f1 * f1) - (4 * f2 * (f0 - force)) >= 0)
                {
                    var positiveRoot = ((-f1) + Math.Sqrt((f1 * f1) - (4 * f2 * (f0 - force)))) / (2 * f2);
                    var negativeRoot = ((-f1) - Math.Sqrt((f1 * f1) - (4 * f2 * (f0 - force)))) / (2 * f2);
                    // The root on the positive side of the ADC range is preferred, falling back to
                    // the other one.
                    return (positiveRoot >= 0) ? positiveRoot : negativeRoot;
                }

                return Double.NaN;
            }

            // With power 3, Ax^3 = y
            var roots = Cubic.RealRoots((f0 - force) / f3, f1 / f3, f2 / f3);
            // The first non-NaN, non-negative root is taken, in the order the library returns
            // them.
            if (!Double.IsNaN(roots.Item1) && roots.Item1 >= 0)
            {
                return roots.Item1;
            }

            if (!Double.IsNaN(roots.Item2) && roots.Item2 >= 0)
            {
                return roots.Item2;
            }

            if (!Double.IsNaN(roots.Item3) && roots.Item3 >= 0)
            {
                return roots.Item3;
            }


            // Only negative or NaN roots were found, so there is no valid ADC count.
            return Double.NaN;
        }
    }
}
