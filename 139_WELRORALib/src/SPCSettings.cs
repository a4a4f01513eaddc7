/*
 * Holds lower and upper spec and fail limits; each starts at the extreme of the double range, so
 * no finite value falls outside them by default.
 */
using System;

namespace WELRORA.Lib
{
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [Serializable()]
    public class SPCSettings
    {
        public double LowerSpecLimit = double.MinValue;
        public double UpperSpecLimit = double.MaxValue;
        public double LowerFailLimit = double.MinValue;
        public double UpperFailLimit = double.MaxValue;
    }
}
