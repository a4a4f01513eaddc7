using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the status bits of a sensor.
    /// </summary>
    [Flags, ComVisible(false)]
    public enum  EnSensorStatus : byte
    {
        /// <summary>
        /// Flags in a byte. Ok | CalibrationExpired = 3 describes a working sensor that is still
        /// uncalibrated, as every newly created one is.
        /// </summary>
        Ok = 1, 
        /// <remarks>
        /// When a sensor is created this is true.  When a sensor is calibtrated this is false.  The calibrated sensor will do the same measurements 
        /// as this eXpired sensor, but will provide more accurate measured values.
        /// </remarks>
        CalibrationExpired = 2 
    }
}
