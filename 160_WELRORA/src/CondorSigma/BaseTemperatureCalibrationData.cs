/*
 * Holds the root element name shared by stored temperature calibration XML.
 */
namespace WELRORA.CondorSigma
{
    public class BaseTemperatureCalibrationData
    {
        public const string GenericRootElementName = "TemperatureCalibrationData";
    }
}
