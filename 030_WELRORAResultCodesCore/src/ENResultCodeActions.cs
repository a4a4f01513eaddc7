using System;
using System.Runtime.InteropServices;

namespace WELRORA.ResultCodesCore
{
    /// <summary>
    /// this namespace contains the data structures needed for the result codes
    /// Description: Possible disposition actions for the ResultCodes
    /// </summary>
    [Flags]
    [ComVisible(false)]
    public enum ENResultCodeActions : int
    {
        /// <summary>
        /// None is 1 rather than 0, so every value, including the default, carries at least one set
        /// bit.
        /// </summary>
        None = 1,
        Failed = 2,
        Disabled = 4,
        Reject = 8,
        Remark = 16
    }
}
