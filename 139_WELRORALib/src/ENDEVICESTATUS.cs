using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the status bits of a device.
    /// </summary>
	[Flags, ComVisible(false)]
    public enum EnDeviceStatus : byte
    { 
        /// <summary>
        /// Flags in a byte: Ok = 1, Initializing = 2. Both may be set (3); 0 has no name.
        /// </summary>
        Ok = 1, 
        Initializing = 2 
    }
}
