using System;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// True when a and b differ by no more than precision.
        /// </summary>
        public static bool AlmostEquals(double a, double b, double precision = 1e-9)
        {
            return Math.Abs(a - b) <= precision;
        }
    }
}
