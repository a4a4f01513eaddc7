// Stand-in for uEye.Info.Camera and uEye.Info.System of the IDS uEye .NET SDK (uEyeDotNet.dll):
// the camera list and the driver version. Without the SDK and a USB camera the list is empty, no
// plug events are raised, and no driver version is known (0.0).
using System;
using uEye.Defines;
using uEye.Types;

namespace uEye.Info
{
    public static class Camera
    {
#pragma warning disable CS0067 // no camera: the events are never raised
        public static event EventHandler EventNewDeviceUSB;
        public static event EventHandler EventDeviceRemovedUSB;
        public static event EventHandler EventNewDevice;
        public static event EventHandler EventDeviceRemoved;
#pragma warning restore CS0067

        public static Status GetCameraList(out CameraInformation[] cameraList)
        {
            cameraList = new CameraInformation[0];
            return Status.SUCCESS;
        }

        public static Status GetNumberOfDevices(out int numberOfDevices)
        {
            GetCameraList(out CameraInformation[] list);
            numberOfDevices = list.Length;
            return Status.SUCCESS;
        }

        public static Status GetDeviceInfo(int deviceId, out DeviceInformation information)
        {
            information = new DeviceInformation();
            return Status.NO_SUCCESS;
        }
    }

    public static class System
    {
        public static Status GetApiVersion(out Version version)
        {
            version = new Version(0, 0);
            return Status.NO_SUCCESS;
        }

        public static Status GetNetVersion(out Version version)
        {
            version = new Version(0, 0);
            return Status.NO_SUCCESS;
        }
    }
}
