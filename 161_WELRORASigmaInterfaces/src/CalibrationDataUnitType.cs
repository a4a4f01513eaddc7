namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel;

    /// <summary>
    /// The unit of a calibration value.
    /// </summary>
    public enum CalibrationDataUnitType
    {
        /// <summary>
        /// Unknown is value 0 and has no description text, so it is the default.
        /// </summary>
        Unknown,
        [Description("N/AdcCount")]
        NperAdcCount,
        [Description("N/μm")]
        NperMicron,
    }
}
