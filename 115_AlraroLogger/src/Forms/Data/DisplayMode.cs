using System;

namespace Alraro.Logger.Forms.Data
{
    /// <summary>
    /// DisplayModes that specify logger´s handling of log message style
    /// </summary>
    [Flags]
    public enum DisplayMode
    {
        /// <summary>
        /// The normal output mode, no changes
        /// </summary>
        Default = 0,
        /// <summary>
        /// Disable the automatic scroll to the last message
        /// </summary>
        AutoScrollOff = 1,
        /// <summary>
        /// Only show messages corrosponding with a given filter
        /// </summary>
        Filtered = 2,
        /// <summary>
        /// For instance, provide a X-Coord for a messages which acts as an offset
        /// </summary>
        Compare = 4
    }
}
