/*
 * State bits a tester reports, visible to COM. Low bits mark activities such as Busy or Homing,
 * and high bits mark faults and required actions. Several can be set at once, for example Busy |
 * Homing = 0x9.
 */
using System;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [Flags]
    [ComVisible(true)]
    public enum TesterStateFlags : uint
    {
        Busy = 0x00000001,
        Initializing = 0x00000002,
        Positioning = 0x00000004,
        Homing = 0x00000008,
        Testing = 0x00000010,
        JoysticksEnabled = 0x00000020,
        SelectingSensor = 0x00000040,
        CommunicationError = 0x04000000,
        MustBeHomed = 0x08000000,
        MustBeInitialized = 0x10000000,
        ToolProtectionError = 0x20000000,
        Error = 0x40000000,
    }
}
