// Stand-in for the data types of the IDS uEye .NET SDK (uEyeDotNet.dll, namespace uEye.Types),
// with only the fields this program reads.
using uEye.Defines;

namespace uEye.Types
{
    public struct Range<T>
    {
        public T Minimum;
        public T Maximum;
        public T Increment;

        public override string ToString() => $"{Minimum} - {Maximum} ({Increment})";
    }

    public struct Size<T>
    {
        public T Width;
        public T Height;
    }

    public struct Point<T>
    {
        public T X;
        public T Y;
    }

    public struct CameraInfo
    {
        public string SerialNumber;
        public string ID;
        public string CameraID;
        public string Date;
        public string BoardType;
        public string Version;
    }

    public struct SensorInfo
    {
        public string SensorName;
        public string SensorID;
        public SensorColorMode SensorColorMode;
        public bool MasterGain;
        public bool RedGain;
        public bool GreenGain;
        public bool BlueGain;
        public bool GlobalShutter;
        public Size<int> MaxSize;
        public string UpperLeftBayerPixel;
    }

    public struct ImageFormatInfo
    {
        public int FormatID;
        public string FormatName;
        public Size<int> Size;
        public Point<int> Position;
        public BinningMode BinningMode;
        public SubsamplingMode SubsamplingMode;
        public double SensorScalerFactor;
    }

    public enum CaptureStatus
    {
        None,
    }

    public struct LutState
    {
        public bool Enabled;
    }

    public struct LutSupportInfo
    {
        public bool LutHardware;
        public bool LutSoftware;
    }

    public struct DeviceInfoHeartbeat
    {
        public int RuntimeFirmwareVersion;
        public int LinkSpeed_Mb;
        public int Temperature;
    }

    public struct DeviceInformation
    {
        public DeviceInfoHeartbeat DeviceInfoHeartbeat;
    }

    public struct CameraInformation
    {
        public int CameraID;
        public int DeviceID;
        public bool InUse;
        public string Model;
        public string SensorID;
        public string SerialNumber;
        public int Status;
    }

    public static class AutoFeature
    {
        public struct Information
        {
            public int AAntiFlickerMode;
            public int AGainPhotomMode;
            public int AShutterPhotomMode;
            public int AutoAbility;
            public BrightStatus BrightStatus;
            public int SensorWhitebalanceMode;
            public WhitebalanceStatus WhitebalanceStatus;
        }

        public struct BrightStatus
        {
            public int Controller;
            public int CtrlStatus;
            public int Error;
            public int Value;
        }

        public struct WhitebalanceStatus
        {
            public int Controller;
            public WhitebalanceChannelStatus RedChannel;
            public WhitebalanceChannelStatus GreenChannel;
            public WhitebalanceChannelStatus BlueChannel;
        }

        public struct WhitebalanceChannelStatus
        {
            public int Status;
            public int Error;
            public int Value;
        }
    }

    public static class INIParameterIdentifiers
    {
        public enum Attribute
        {
            None,
        }
    }
}
