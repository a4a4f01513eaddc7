/*
 * A calibration tool set that also carries a read-only target value.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationToolSetWithTargetValue : ICalibrationToolSet
    {
        double TargetValue { get; }
    }
}
