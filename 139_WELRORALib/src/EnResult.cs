using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the result of a measurement.
    /// </summary>
    [Serializable, ComVisible(false)]
    public enum  EnResult : byte
    { 
        /// <summary>
        /// Pass is 0, so default(EnResult) is Pass; Fail is 1.
        /// </summary>
        Fail = 1, 
        Pass = 0 
    }
}
