using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Controls;
using Microsoft.Win32;

using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    using CameraServiceUi=NuGet.CameraService.Common.ServiceUI.ICameraServiceUi;

    /// <summary>
    /// CameraStagePositionPair assumes that every camera has been assigned a position and visa versa,
    /// that there is one camera defined for each position
    /// </summary>
    public class CameraStagePositionPair
    {
        /// <summary>
        /// cameraservice object which can control the camera
        /// </summary>
        public CameraServiceUi Camera { get; set; }
        /// <summary>
        /// location of the stage where the substrate holder must be positioned to let the camera obtain an image of the substrate holder
        /// </summary>
        public SigmaInterfaces.StagePosition stagePosition { get; set; }
    }
}
