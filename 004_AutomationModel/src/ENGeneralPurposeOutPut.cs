/*
 * Four general-purpose output channels numbered from zero. Their Description attributes label them
 * OC1 to OC4, one higher than the channel number, so Channel0 is described as OC1.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENGeneralPurposeOutPut>))]
    public enum ENGeneralPurposeOutPut : int
    {
        [Description("OC1 (Open Collector 1)")]
        Channel0 = 0,

        [Description("OC2 (Open Collector 2)")]
        Channel1 = 1,

        [Description("OC3 (Open Collector 3)")]
        Channel2 = 2,

        [Description("OC4 (Open Collector 4)")]
        Channel3 = 3
    }
}
