/*
 * Computes two coefficients, returned through out parameters, from paired arrays of temperature
 * ADC and normalized force ADC readings.
 */
namespace WELRORA.CondorSigma
{
    public interface ICalculateCoefficientsTemperatureCalibrationForceSensor
    {
        void GetCoefficients(double[] temperatureADCs, double[] normalizedForceADCs, out double coeff0, out double coeff1);
    }
}
