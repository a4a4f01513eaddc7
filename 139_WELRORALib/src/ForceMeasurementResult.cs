using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the different results of the force measurements.
    /// </summary>
    [Serializable,ComVisible(false)]
    public enum ForceMeasurementResult
    {
        /// <summary>
        /// Peak
        /// </summary>
        Peak=0, End
    }
}
