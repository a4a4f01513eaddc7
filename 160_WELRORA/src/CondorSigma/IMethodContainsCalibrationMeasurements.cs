/*
 * Calibration readings: a measurement value, its ADC value and a temperature ADC value, each of
 * which may be null.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodContainsCalibrationMeasurements
    {
        double? MeasurementValue { get; }
        double? MeasurementADCValue { get; }
        double? TemperatureADCValue { get; }
    }
}
