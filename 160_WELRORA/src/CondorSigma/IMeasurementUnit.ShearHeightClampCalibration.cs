using System.Windows;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public partial interface IMeasurementUnit
    {
        /// <summary>
        /// Calibrates the clamp current of the shear-height clamp for the sensor with this serial
        /// number (the measurement unit's own procedure; the main window offers it when a sensor
        /// assembly needs it).
        /// </summary>
        void PerformShearHeightClampCurrentCalibration(ITester tester, string sensorSerialNumber, Window owner);
    }
}
