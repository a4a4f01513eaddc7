namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The result of the last calibration measurement (the averaged force, the averaged AD counts
    /// and the temperature AD counts); null until a calibration has been measured.
    /// </summary>
    public abstract partial class BaseCalibrationMethod
    {
        protected double? MeasurementValue { get; set; }
        protected double? MeasurementADCValue { get; set; }
        protected double? TemperatureADCValue { get; set; }
    }
}
