// Stand-in for the enums of the IDS uEye .NET SDK (uEyeDotNet.dll, namespaces uEye.Defines and
// uEye.Defines.IO), holding only the values this program uses. No uEye SDK is installed here.
// Where two parts of the program name one value differently, both names are kept as aliases.
using System;

namespace uEye.Defines
{
    public enum Status
    {
        SUCCESS = 0,
        NO_SUCCESS = -1,
        CANT_OPEN_DEVICE = 3,
        CantCommunicateWithDriver = 4,
        InvalidCameraHandle = 1,
        IoRequestFailed = 10,
        INVALID_BUFFER_SIZE = 105,
        SEQ_BUFFER_IS_LOCKED = 135,
        CAPTURE_RUNNING = 140,
        NOT_SUPPORTED = 155,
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
    public enum BinningMode
    {
        Disable = 0,
        Vertical2X = 0x1,
        Horizontal2X = 0x2,
        Vertical4X = 0x4,
        Horizontal4X = 0x8,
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
        User,
    }

    public enum LutState
    {
        Disabled,
        Enabled,
    }

    public enum ColorCorrectionMode
    {
        Disable,
        Enable,
        BG40Enhanced,
        HQ,
        HQEnhanced,
    }

    /// <summary>Activation of an auto feature; 070 and 189 name the same values differently.</summary>
    public enum ActivateMode
    {
        Disable = 0,
        Off = Disable,
        Enable = 1,
        OnContinuous = Enable,
        Once = 2,
        OnOnce = Once,
        ONCE = Once,
    }

    public enum ColorMode
    {
        Mono8,
        BGR8Packed,
    }

    public enum SensorColorMode
    {
        Monochrome,
        BayerPixelFormat,
    }

    public enum ColorTemperatureRgbMode
    {
        None,
    }

    public enum DeviceParameter
    {
        FORCE_VIDEO_STOP,
    }

    public enum DeviceEnumeration
    {
        UseDeviceId = 0x8000,
    }

    [Flags]
    public enum IdleState
    {
        None = 0,
        AllowStateChanges = 0x1,
    }

    public static class Whitebalance
    {
        public enum Type
        {
            Grayworld,
            SOFTWARE_ONCE,
        }
    }
}

namespace uEye.Defines.IO
{
    [Flags]
    public enum GPIO
    {
        _1 = 1,
        GPIO1 = _1,
        _2 = 2,
        GPIO2 = _2,
        _4 = 4,
        _8 = 8,
        _16 = 16,
        _32 = 32,
    }

    [Flags]
    public enum GPIOConfiguration
    {
        INPUT = 0x1,
        Input = INPUT,
        OUTPUT = 0x2,
        Output = OUTPUT,
    }

    public enum State
    {
        Off = 0,
        Low = Off,
        On = 1,
        High = On,
    }

    public enum Direction
    {
        Input,
        Output,
    }
}
