/*
 * Bit flags for homed X, Y, Z axes and head attachment, combinable by bitwise OR.
 */
using System;

namespace WELRORA.CoreCondorSigma
{
    [Flags]
    enum EnSigmaUserData
    {
        X_axis_Homed = 0x0001,
        Y_axis_Homed = 0x0002,
        Z_axis_Homed = 0x0004,
        HeadHasBeenAttachedAtLeastOnce = 0x0008
    }

}
