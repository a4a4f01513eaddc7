using System;

namespace WELRORA.AutoFocus.Models
{
    /// <summary>
    /// Told when a camera's focus search starts (IsFocussing true) and ends (false).
    /// </summary>
    public class FocusStatusChangedEventArgs : EventArgs
    {
        public FocusStatusChangedEventArgs(string cameraId, bool isFocussing)
        {
            CameraId = cameraId;
            IsFocussing = isFocussing;
        }

        public string CameraId { get; }

        public bool IsFocussing { get; }
    }
}
