using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Eventargs with reference for changed camera.
    /// </summary>
    public class CameraSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Public readonly field set once in the constructor; handlers see the camera that was
        /// selected when the event was raised.
        /// </summary>
        public readonly ICameraApiLight Camera;

        public CameraSelectionChangedEventArgs(ICameraApiLight camera)
        {
            Camera = camera;
        }
    }
}
