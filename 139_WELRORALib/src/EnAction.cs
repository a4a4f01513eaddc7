using System;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the actions to take on a result.
    /// </summary>
    [Flags]
    public enum EnAction : uint
    {
        /// <summary>
        /// Flags: None = 0, Abort = 1, AskRetry = 2, DisableManualMove = 4. For example, Abort |
        /// AskRetry = 3.
        /// </summary>
        None,
        Abort,
        AskRetry,
        DisableManualMove = 4
    }
}
