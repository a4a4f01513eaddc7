using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.HalconScriptRunner.ServiceUI;

namespace WELRORA.SharedClasses
{
    public partial interface ITester : IHalconScriptRunnerHost
    {
        /// <summary>
        /// The camera management service of the tester: the automation opens the cameras that its
        /// entries need, closes them afterwards and reads the lights of a camera.
        /// </summary>
        new ICameraManagementServiceUi CameraManagementService { get; }

        /// <summary>
        /// Runs the Halcon scripts of the automation (set by the main window from its container).
        /// </summary>
        IHalconScriptRunnerServiceUi HalconScriptRunner { get; set; }
    }
}
