// Stand-in for the enums, data types and the camera manager of the VFU (Visiosens vEye) camera SDK,
// holding only the values and members this program uses. The SDK and its USB cameras can't be had
// here: the camera manager finds no camera and never reports a plug event.
// Where the program names one value in two spellings, both names are aliases of one value.
using System;

namespace VFU
{
    public enum LedMode { OFF = 0, Off = OFF, ON = 1, BLINK_CH0 = 2, BLINK_CH1 = 3, NoChange = 4, Broadband = 5, VisibleBlue = 6 }

    public enum LedTarget { RING_CONNECTOR = 0, Lighting1 = RING_CONNECTOR, BACKSIDE_CONECTOR = 1 }

    public enum IOStatus { Low = 0, High = 1, NoChange = 2 }

    public enum SkipFactor
    {
        SkipFactor_x1 = 1, None = SkipFactor_x1,
        SkipFactor_x2 = 2, SkipEvery2 = SkipFactor_x2,
        SkipFactor_x4 = 4, SkipEvery4 = SkipFactor_x4,
        SkipFactor_x8 = 8, SkipFactor_x16 = 16, SkipFactor_x32 = 32,
    }

    public enum VfImageFormat
    {
        IMG_FORMAT_INVALID = 0,
        VFI_RAW_8, VFI_RAW_10, VFI_GREY_8, VFI_GREY_10, VFI_BITMAP, VFI_BITMAP_GREY,
        VFI_RGB_888, VFI_BGR_888, VFI_RGB_101010, VFI_BGR_101010, VFI_INTERLEAVED_BGR_RAW_10,
        VFI_RAW_BAYER_8_BG, VFI_RAW_BAYER_8_GB, VFI_RAW_BAYER_8_GR, VFI_RAW_BAYER_8_RG,
        VFI_RAW_BAYER_10_BG, VFI_RAW_BAYER_10_GB, VFI_RAW_BAYER_10_GR, VFI_RAW_BAYER_10_RG,
        IMG_FORMAT_BGR24, Bgr24 = IMG_FORMAT_BGR24, IMG_FORMAT_RGB24, Rgb24 = IMG_FORMAT_RGB24,
        IMG_FORMAT_BGR555, IMG_FORMAT_BGRX8888, IMG_FORMAT_COL12, IMG_FORMAT_GREY10RAW, IMG_FORMAT_MONO8,
        IMG_FORMAT_MONO_12, IMG_FORMAT_PICTURE, IMG_FORMAT_RAW, IMG_FORMAT_RAWALT, IMG_FORMAT_RGB10RAW,
        IMG_FORMAT_RGB48, IMG_FORMAT_RGB888, IMG_FORMAT_RGBX8888, IMG_FORMAT_SCALED_COL, IMG_FORMAT_SCALED_MONO,
        IMG_FORMAT_VISIOSENS_BITMAP, VfImageFormatRoiRaw,
    }

    public enum Gain
    {
        GLOBAL = 0, GlobalExternal = GLOBAL,
        RED = 1, Red = RED,
        GREEN = 2, Green = GREEN,
        BLUE = 3, Blue = BLUE,
        GREEN_RED = 4, GreenRed = GREEN_RED,
        GREEN_BLUE = 5, GreenBlue = GREEN_BLUE,
    }

    public enum SubsamplingMode { HalfSum }

    public enum UserFlashBank { Bank0, Bank1, Bank2, Bank3, Bank4 }

    public enum Target { NONE = 0, OFF = NONE, HARDWARE = 1, SOFTWARE = 2 }

    public enum TriggerType { RisingEdge, FallingEdge }

    public enum TriggerMode { TriggerMode_Off, TriggerMode_Software }

    public enum FlipMode { None, HorizontalFlip, VerticalFlip, Both }

    public enum PlugAction { Plugin, Plugout }

    /// <summary>One image as the camera delivers it; ImageData is a byte[], ushort[] or Bitmap.</summary>
    public class VfImage
    {
        public object ImageData { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public VfImageFormat ImageFormat { get; set; }
    }

    public delegate void PlugInOutCallbackDelegate(PlugAction plugAction, IVFUCam[] vfuCameraObjects);

    /// <summary>
    /// Lists the connected VFU cameras. Without the SDK and a USB camera the list stays empty and
    /// no plug event is raised.
    /// </summary>
    public static class VfuCameraManager
    {
        public static IVFUCam[] VFUCameraObjects { get; private set; } = new IVFUCam[0];

        public static void Init()
        {
            VFUCameraObjects = new IVFUCam[0];
        }

        public static void Init(PlugInOutCallbackDelegate plugInOutCallback)
        {
            VFUCameraObjects = new IVFUCam[0];
        }

        public static void Dispose()
        {
            VFUCameraObjects = new IVFUCam[0];
        }
    }
}

namespace VFU.Streaming
{
    public delegate void StreamCallbackDelegate(VfImage image);
    public delegate void StreamFrameDroppedCallbackDelegate();
    public delegate void StreamErrorCallbackDelegate(Exception exception);
}

namespace VFU
{
    public class WhiteBalanceFactors
    {
        public double RedFactor { get; set; }
        public double GreenFactor { get; set; }
        public double BlueFactor { get; set; }
    }

    /// <summary>A named image ROI the camera offers.</summary>
    public struct ImageRoiPresets
    {
        public string Name { get; set; }
        public System.Drawing.Rectangle Roi { get; set; }
    }
}

namespace VFU
{
    /// <summary>The gain channel that stands for all channels at once.</summary>
    public static class GainChannel
    {
        public const Gain GAIN_CHANNEL_ALL = Gain.GLOBAL;
    }

    /// <summary>Raised by the SDK when the camera or its driver fails inside a call.</summary>
    public class InternalException : Exception
    {
        public InternalException(string message) : base(message)
        {
        }
    }

    /// <summary>Raised by the SDK when the stream dropped the frame that was asked for.</summary>
    public class FrameDroppedException : Exception
    {
        public FrameDroppedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// What the SDK hands out for a camera whose device driver it does not support; never created
    /// here, because no camera is found.
    /// </summary>
    public abstract class NotSupportedCameraDeviceDriver
    {
        public abstract void CamDeviceDriverVersionGet(out uint driverVersion);
    }
}
