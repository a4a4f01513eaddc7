// Stand-in for the enums of the IDS uEye .NET SDK (uEyeDotNet.dll, namespaces uEye.Defines and
// uEye.Defines.IO), holding only the values this program uses. No uEye SDK is installed here.
using System;

namespace uEye.Defines
{
    public enum Status
    {
        SUCCESS = 0,
        NO_SUCCESS = -1,
    }

    [Flags]
    public enum SubsamplingMode
    {
        Disable = 0,
        Vertical2X = 0x1,
        Horizontal2X = 0x2,
        Vertical4X = 0x4,
        Horizontal4X = 0x8,
        Vertical3X = 0x10,
        Horizontal3X = 0x20,
        Vertical5X = 0x40,
        Horizontal5X = 0x80,
        Vertical6X = 0x100,
        Horizontal6X = 0x200,
        Vertical8X = 0x400,
        Horizontal8X = 0x800,
        Vertical16X = 0x1000,
        Horizontal16X = 0x2000,
    }

    [Flags]
    public enum RopEffectMode
    {
        None = 0,
        UpDown = 0x8,
        LeftRight = 0x10,
    }

    public enum LutMode
    {
        Gamma,
    }

    public enum ColorCorrectionMode
    {
        Disable,
        Enable,
        BG40Enhanced,
        HQ,
    }

    public enum ActivateMode
    {
        Disable,
        Enable,
        Once,
    }

    public static class Whitebalance
    {
        public enum Type
        {
            Grayworld,
        }
    }
}

namespace uEye.Defines.IO
{
    [Flags]
    public enum GPIO
    {
        GPIO1 = 1,
        GPIO2 = 2,
    }

    public enum GPIOConfiguration
    {
        INPUT,
        OUTPUT,
    }

    public enum State
    {
        Off,
        On,
    }
}
