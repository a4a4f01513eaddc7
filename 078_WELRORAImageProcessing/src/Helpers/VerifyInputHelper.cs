/*
 * Reports whether a double is a usable finite value: NaN, either infinity, and the two extremes
 * double.MaxValue and double.MinValue all give false.
 */
namespace WELRORA.ImageProcessing.Helpers
{
    public static class VerifyInputHelper
    {
        public static bool VerifyDouble(double val)
        {
            if(
                double.IsNaN(val)
             || double.IsInfinity(val)
             || double.IsNegativeInfinity(val)
             || double.IsPositiveInfinity(val)
             || val == double.MaxValue
             || val == double.MinValue)
            {
                return false;
            }

            return true;
        }
    }
}
