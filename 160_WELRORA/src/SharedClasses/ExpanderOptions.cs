using System;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Which expanders (groups of settings) the editor of a method offers.
    /// </summary>
    [Flags]
    public enum ExpanderOptions
    {
        None = 0,
        AllExpanderOptions = ~0
    }
}
