/*
 * Declares three enums: measurement unit kinds, predefined sensor codes and AD converter print
 * revisions.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    /// <summary>
    /// Each value is a distinct power of two, so one unit can combine kinds, for example Pull |
    /// Shear = 6.
    /// </summary>
    [Flags]
    [ComVisible(false)]
    public enum MeasurementUnitType
    {
        None = 0,
        Revolving = 1,
        Pull = 2,
        Shear = 4,
        Lift = 8,
        Tweezer = 16,
        Nano = 32,
        Impact = 64,
    }

    /// <summary>
    /// Not marked as flags, so these values are plain distinct codes.
    /// </summary>
    public enum PredefinedSensor
    {
        Pull2N        = 500,
        Pull20N       = 800,
        Shear20N      = 2800,
        Shear100N     = 3000,
        Touchdown20N  = 4800
    }


    [ComVisible(false)]
    public enum RevisionAdConverterPrint : ushort
    {
        Type1 = 1,
        Type2WithOffsetControl = 2,
    }
}
