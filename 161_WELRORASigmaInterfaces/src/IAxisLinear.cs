namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Defines liner axis functionality.
    /// </summary>
    public interface IAxisLinear
    {
        /// <summary>
        /// AbsPosition and AxisName are read-only. The calibration, scaling, climate and work-area
        /// values can be set by any holder.
        /// </summary>
        double AbsPosition { get; }
        double CalibrationFactor { get; set; }
        double ScalingFactor { get; set; }
        double Humidity { get; set; }
        double Temperature { get; set; }
        double WorkAreaMax { get; set; }
        double WorkAreaMin { get; set; }
        // info needed by the trajectory calculation.
        bool MovesHead { get; }
        string AxisName { get; }
    }
}
