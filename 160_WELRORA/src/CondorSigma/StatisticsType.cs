/*
 * Lists the statistic kinds a result can be summarised by, stored as a byte and numbered 0 to 7 by
 * order. Each member carries a Description display text, such as "Std. deviation" for StdDev, and
 * the type is converted by CustomEnumTypeConverter.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [TypeConverter(typeof(CustomEnumTypeConverter<StatisticsType>))]
    public enum StatisticsType : byte
    {
        [Description("Value")] Value,
        [Description("Average")] Average,
        [Description("Minimum")] Minimum,
        [Description("Maximum")] Maximum,
        [Description("Range")] Range,
        [Description("Std. deviation")] StdDev,
        [Description("Fails")] Fails,
        [Description("Pass")] Pass
    }
}
