/*
 * Supplies the software version, user, tester and customer strings that calibration report data
 * also exposes.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationPropertiesProvider
    {
        string SoftwareVersion { get; }
        string UserName { get; }
        string TesterName { get; }
        string TesterSerialNumber { get; }
        string CustomerName { get; }
    }
}
