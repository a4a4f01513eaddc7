/*
 * A calibration reading paired with the light intensity it aimed at.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationValueEntryBrightness : ICalibrationValueEntry
    {
        double TargetLightIntensity { get; }
    }
}
