/*
 * Holds the same four automatic contrast choices as ENAutoContrasts, at the same values 0 to 3,
 * plus fixed contrasts from 10 to 160 in steps of 10, each shown through its Description and
 * CustomEnumTypeConverter.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Models
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENContrasts>))]
    public enum ENContrasts
    {
        [Description("auto")]
        auto = 0,

        [Description("auto_contrast")]
        auto_contrast = 1,

        [Description("auto_contrast_hyst")]
        auto_contrast_hyst = 2,

        [Description("auto_min_size")]
        auto_min_size = 3,

        /// <summary>
        /// The integer is an ordinal, not the contrast: _10 is 4, and _160 is 4 + (160 / 10 − 1) =
        /// 19, so read the number from the Description.
        /// </summary>
        [Description("10")]
        _10 = 4,

        [Description("20")]
        _20 = 5,

        [Description("30")]
        _30 = 6,

        [Description("40")]
        _40 = 7,

        [Description("50")]
        _50 = 8,

        [Description("60")]
        _60 = 9,

        [Description("70")]
        _70 = 10,

        [Description("80")]
        _80 = 11,

        [Description("90")]
        _90 = 12,

        [Description("100")]
        _100 = 13,

        [Description("110")]
        _110 = 14,

        [Description("120")]
        _120 = 15,

        [Description("130")]
        _130 = 16,

        [Description("140")]
        _140 = 17,

        [Description("150")]
        _150 = 18,

        [Description("160")]
        _160 = 19,
    }
}
