/*
 * Carries one push of a camera mode: the requester object, the mode and the image format, for
 * handlers of the push-requested and push-done events.
 */
using System;

namespace WELRORA.NuGet.CameraService.Common.Models
{
    public class PushCameraModeEventArgs : EventArgs
    {
        public PushCameraModeEventArgs(object requester, CameraMode mode, ImageFormatType imageFormat)
        {
            Requester = requester;
            Mode = mode;
            ImageFormat = imageFormat;
        }

        public object Requester { get; }
        public CameraMode Mode { get; }
        public ImageFormatType ImageFormat { get; }
    }
}
