using System.Windows;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Temperature correction of a force sensor: corrects raw force counts for the temperature
    /// read in AD counts on the sensor.
    /// </summary>
    public partial interface ITemperatureCalibrationData
    {
        double ApplyCalibration(double adcountsForce, double adcountsTemperature);
        double InverseCalibration(double temperatureCorrectedCounts, double adcountsTemperature);
        UIElement GetUIElementCalibrationDataEditProperties();
        void SanityCheck(string sensorName);
    }
}
