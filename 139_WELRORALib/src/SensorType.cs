/*
 * Flags stored in a byte with one bit per sensor kind. Six bits are used, so for example Pull |
 * Shear is 0x03.
 */
using System;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [Flags]
    [ComVisible(false)]
    public enum SensorType : byte
    {
        None = 0x00,
        Pull  = 0x01,
        Shear = 0x02,
        Touchdown = 0x4,
        Impact = 0x8,
        ve150Newton = 0x10,
        MosforceInlineShearWBMS = 0x20,
    }
}
