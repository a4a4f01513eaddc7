/*
 * Describes a force range as display text, an optional value in newtons and a unit, and keeps one
 * shared entry that stands for any force range.
 */
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.ViewModels
{
    public struct SensorForceRange
    {
        public string ForceRangeText { get; set; }
        public double? ForceInNewton { get; set; }
        public string Unit { get; set; }
    }
    public static class FlyWeights
    {
        /// <summary>
        /// A null force and an empty unit mark the entry that sets no force limit.
        /// </summary>
        public static SensorForceRange EmptySensorForceRangeFlyweight { get; } = new SensorForceRange()
        {
            ForceInNewton = null,
            ForceRangeText = Resources.ViewMethodSettings_AnyForceRange,
            Unit = string.Empty
        };
    }
}
