/*
 * Two rotation directions: ClockWise is stored as 0 and CounterClockWise as 1.
 */
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public enum RotationDirection
    {
        ClockWise = 0,
        CounterClockWise = 1,
    }
}
