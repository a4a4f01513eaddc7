/*
 * A flags enum for measurement unit user data; Homed is bit 0.
 */
using System;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    [Flags]
    public enum EnRmuUserData
    {
        Homed = 1,
    }
}
