using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public partial interface ITester
    {
        /// <summary>
        /// The focus service of the cameras: per-camera focus settings, search distance and frame
        /// distance, and the focus search.
        /// </summary>
        ICameraFocusServiceUi CameraFocusService { get; }

        /// <summary>
        /// Writes the value to the digital output that the rule connects (e.g. a camera's vacuum).
        /// </summary>
        void ExecuteIOConnectionRule(IOConnectionRule rule, bool value);
    }
}
