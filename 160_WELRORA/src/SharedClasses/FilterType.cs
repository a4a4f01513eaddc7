/*
 * Byte-backed filter kinds numbered 0 to 4, marked Obsolete so that every use raises an obsolete
 * warning.
 */
using System;

namespace WELRORA.SharedClasses
{
    [Obsolete]
    public enum FilterType : byte
    {
        None,
        UserDefined,
        LowpassFirstOrder,
        LowpassButterWorth,
        BandButterWorth
    }
}
