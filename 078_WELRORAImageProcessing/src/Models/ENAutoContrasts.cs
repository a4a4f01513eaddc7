/*
 * Four automatic contrast choices numbered 0 to 3, each tagged with a Description equal to its
 * member name and converted through CustomEnumTypeConverter.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Models
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENAutoContrasts>))]
    public enum ENAutoContrasts
    {
        [Description("auto")]
        auto = 0,

        [Description("auto_contrast")]
        auto_contrast = 1,

        [Description("auto_contrast_hyst")]
        auto_contrast_hyst = 2,

        [Description("auto_min_size")]
        auto_min_size = 3
    }
}
