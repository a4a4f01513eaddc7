using System.ComponentModel;

namespace WELRORA.Statistics {
    /// <summary>
    /// Which statistics a set of SPC control limits is for.
    /// </summary>
    public enum ENControlLimitTypes {
        [Description("All measurements")]
        AllMeasurementStatistics,
        [Description("Samples")]
        SampleStatistics,
        [Description("Groups")]
        GroupStatistics,
        [Description("Gradings")]
        GradingStatistics,
        [Description("SPC")]
        Spc,
    }
}
