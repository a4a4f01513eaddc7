// Stand-in for uEye.Info.Camera of the IDS uEye .NET SDK (uEyeDotNet.dll): the camera list.
// Without the SDK and a USB camera the list is empty, and no plug events are raised.
using System;
using uEye.Defines;
using uEye.Types;

namespace uEye.Info
{
    public static class Camera
    {
        public static event EventHandler EventNewDeviceUSB;
        public static event EventHandler EventDeviceRemovedUSB;

        public static Status GetCameraList(out CameraInformation[] cameraList)
        {
            cameraList = new CameraInformation[0];
            return Status.SUCCESS;
        }
    }
}
