/*
 * A calibration reading paired with the target value it belongs to.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationValueEntryWithTarget : ICalibrationValueEntry
    {
        double TargetValue { get; }
    }
}
