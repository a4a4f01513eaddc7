/*
 * Extends basic camera control with stage handling. It can get the camera for a stage position,
 * set or read the stage position, and move from camera to tool position. It also builds a combined
 * camera-and-tester user control that takes user-rights checks into account.
 */
using System.Windows;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.SigmaInterfaces
{
    public interface ICameraControl : ICameraControlBasic
    {
        UIElement GetUserControlCombinedCameraTesterTools(ICameraServiceUi camera, object previewViewModel,
            IUserRightsEvaluator userRightsEvaluator);

        void MoveFromCameraToRelativeToolPosition(bool applyReverseOfset);
        ICameraServiceUi CameraFromStagePosition(StagePosition stagePosition);
        void SetStagePosition(StagePosition stagePosition);
        /// <summary>
        /// The action is passed together with the target position, so the position change and the
        /// work can be handled as one call.
        /// </summary>
        void SetStagePositionRestoreOnError(StagePosition stagePosition, System.Action action);
        StagePosition CurrentStagePosition { get; }
        bool IsAtToolPosition { get; }
    }
}
