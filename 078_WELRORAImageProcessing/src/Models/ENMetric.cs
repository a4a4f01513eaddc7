/*
 * Four polarity metrics numbered 0 to 3; identifiers stay snake_case, while each Description gives
 * capitalized, spaced text such as "Use polarity" for display through CustomEnumTypeConverter.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Models
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENMetric>))]
    public enum ENMetric
    {
        [Description("Use polarity")]
        use_polarity = 0,

        [Description("Ignore global polarity")]
        ignore_global_polarity = 1,

        [Description("Ignore local polarity")]
        ignore_local_polarity = 2,

        [Description("Ignore color polarity")]
        ignore_color_polarity = 3
    }
}
