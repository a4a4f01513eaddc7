using System.Windows;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Windows the SPC warnings need from the main program.
    /// </summary>
    public interface ISPCWarningWindowServices
    {
        /// <summary>
        /// Blocks further operator work until an engineer logs in; returns what the login gives back
        /// (null when no engineer unlocked).
        /// </summary>
        string PerformBlockForOperators(Window parent);
    }
}
