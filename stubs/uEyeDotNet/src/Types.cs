// Stand-in for the data types of the IDS uEye .NET SDK (uEyeDotNet.dll, namespace uEye.Types),
// with only the fields this program reads.
using System.Drawing;

namespace uEye.Types
{
    public struct CameraInfo
    {
        public string SerialNumber;
        public string ID;
    }

    public struct SensorInfo
    {
        public string SensorName;
    }

    public struct ImageFormatInfo
    {
        public Size Size;
    }

    public struct LutSupportInfo
    {
        public bool LutHardware;
        public bool LutSoftware;
    }

    public struct DeviceInfoHeartbeat
    {
        public int RuntimeFirmwareVersion;
    }

    public struct DeviceInformation
    {
        public DeviceInfoHeartbeat DeviceInfoHeartbeat;
    }

    public struct CameraInformation
    {
        public int DeviceID;
    }
}
