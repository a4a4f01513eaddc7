/*
 * Reads the current stage position and maps a stage position to its camera.
 */
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.SigmaInterfaces
{
    public interface IGetStagePosition
    {
        ICameraServiceUi CameraFromStagePosition(StagePosition stagePosition);
        StagePosition CurrentStagePosition { get; }
    }
}
