/*
 * Provides simulated measurement data as a V3xMeasurement.
 */
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface ISimulate
    {
        V3xMeasurement getData();
    }
}
