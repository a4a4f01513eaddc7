using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Provide the current selected camera with the interface of <see cref="ICameraApiLight"/> .
    /// </summary>
    public interface ICameraSelectionProvider
    {
        ICameraApiLight GetCurrentlySelectedCamera();

        /// <summary>
        /// Pair with GetCurrentlySelectedCamera to read the initial selection before the first
        /// change arrives.
        /// </summary>
        event EventHandler<CameraSelectionChangedEventArgs> CameraChanged;
    }
}
