/*
 * Writes and reads four touchdown sensor calibration values, named f3 down to f0, in the same
 * order, and holds the shear height clamp current.
 */
namespace WELRORA.CondorSigma
{
    public interface IHasTDSensor
    {
        void SetCalibrationDataTouchdownSensor(double f3, double f2, double f1, double f0);
        void GetCalibrationDataTouchdownSensor(out double f3, out double f2, out double f1, out double f0);

        double ShearHeightClampCurrent { get; set; }
    }
}
