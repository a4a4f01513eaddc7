namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// How a sensor is calibrated: with weights (Weight, or FromKg with the weights given in
    /// kilograms), against a force gauge (Gauge), in segments (Segmented), or by the target force
    /// measurements of a calibration tool (ForceMeasurements).
    /// </summary>
    public enum CalibrationTypes
    {
        Weight,
        FromKg,
        Gauge,
        Segmented,
        ForceMeasurements,
    }
}
