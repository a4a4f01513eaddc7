using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator with the result codes of the ResultCodes enumerator.
    /// </summary>
    [Serializable, ComVisible(false)]
    public enum  EnResultCode
    {
        /// <summary>
        /// None is 0 and the other members are single bits, 2 and 4. The value 1 has no member.
        /// </summary>
        None,
        /// <summary>
        /// liftoff
        /// </summary>
        PadLift = 0x2,
        /// <summary>
        /// IMC-er-or  (intermetallic break)
        /// </summary>
        IntermetallicBreak = 0x4
    }
}
