/*
 * Builds the measurement unit that a BaseMUInfo record describes.
 */
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface IMUFactory
    {
        IMeasurementUnit GetMeasurementUnit(BaseMUInfo muInfo);
    }
}
