/*
 * Names four ordering comparisons, stored as a byte; each member carries its operator symbol as
 * its Description.
 */
using System.ComponentModel;

using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [TypeConverter(typeof(WELRORA.UtilsManaged.CustomEnumTypeConverter<ENComparers>))]
    public enum ENComparers : byte
    {
        [Description("<")]
        Smaller,
        [Description("<=")]
        SmallerOrEqual,
        [Description(">")]
        Larger,
        [Description(">=")]
        LargerOrEqual,
    }

}
