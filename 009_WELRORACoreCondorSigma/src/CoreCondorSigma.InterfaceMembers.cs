using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.AutoFocus.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.CoreCondorSigma
{
    // Members of the tester's interfaces (161) that the other partial files do not hold; each
    // forwards to the tester's own implementation.
    public sealed partial class CoreCondorSigma
    {
        private readonly StringBuilder xVirtualAxisDefinition = new StringBuilder();
        private readonly StringBuilder yVirtualAxisDefinition = new StringBuilder();
        private readonly StringBuilder zVirtualAxisDefinition = new StringBuilder();
        private readonly StringBuilder rotationalVirtualAxisDefinition = new StringBuilder();
        private readonly StringBuilder tiltVirtualAxisDefinition = new StringBuilder();

        /// <summary>
        /// Runs the action with the machine marked busy (so a wafer loader or remote host waits),
        /// the joysticks wrapped as for any other action; the previous busy state comes back after.
        /// </summary>
        public void PerformActionMachinePublicApi(Action toPerform, CancellationToken cancellationToken = default(CancellationToken))
        {
            var wasBusy = MachineBusy;
            MachineBusy = true;
            try
            {
                PerformAction(toPerform, cancellationToken);
            }
            finally
            {
                MachineBusy = wasBusy;
            }
        }

        public async Task PerformActionMachinePublicApiAsync(Func<Task> taskToPerform, CancellationToken cancellationToken = default(CancellationToken))
        {
            var wasBusy = MachineBusy;
            MachineBusy = true;
            try
            {
                await PerformActionAsync(taskToPerform, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                MachineBusy = wasBusy;
            }
        }

        /// <summary>
        /// Hands the remote-online partner (wafer loader, host) to the automation engine, like the
        /// other remote calls; without an engine there is nobody to tell.
        /// </summary>
        public void ExchangeRemoteOnline(IRemoteOnline remoteOnline)
        {
            Utils45.LogFunctionCall(this);
            AutomationExecutionEngine?.ExchangeRemoteOnline(remoteOnline).GetAwaiter().GetResult();
        }

        void ITesterSupportForFindingFiducial.HandleJogMove(KeyEventArgs e)
        {
            if (Key2JogMoves(e, out JogMoves jogMoves))
            {
                HandleJogMove(jogMoves);
            }
        }

        // The focus search of this tester cannot be cancelled once started; the token is not used.
        Task ICameraControlBasic.FindFocusIfConfiguredAsync(ICameraServiceUi camera, CancellationToken cancelationToken, FocusFindingModel focusFindingModel) =>
            FindFocusIfConfiguredAsync(camera, focusFindingModel);

        Task ICameraControlBasic.FindFocusUnconditionallyAsync(ICameraServiceUi camera, CancellationToken cancelationToken, FocusFindingModel focusFindingModel) =>
            FindFocusUnconditionallyAsync(camera, focusFindingModel);

        public void MoveZ(double zPos) => ((IMoveZ)this).MoveZ(zPos);

        void IMoveToFiducial.MoveXY(double xPos, double yPos) => ((IMoveXY)this).MoveXY(xPos, yPos);

        public void AppendXVirtualAxisDefinition(string s) => xVirtualAxisDefinition.Append(s);
        public void AppendYVirtualAxisDefinition(string s) => yVirtualAxisDefinition.Append(s);
        public void AppendZVirtualAxisDefinition(string s) => zVirtualAxisDefinition.Append(s);
        public void AppendRotationalVirtualAxisDefinition(string s) => rotationalVirtualAxisDefinition.Append(s);
        public void AppendTiltVirtualAxisDefinition(string s) => tiltVirtualAxisDefinition.Append(s);
        public string ReportXVirtualAxisDefinition() => xVirtualAxisDefinition.ToString();
        public string ReportYVirtualAxisDefinition() => yVirtualAxisDefinition.ToString();
        public string ReportZVirtualAxisDefinition() => zVirtualAxisDefinition.ToString();
        public string ReportRotationalVirtualAxisDefinition() => rotationalVirtualAxisDefinition.ToString();
        public string ReportTiltVirtualAxisDefinition() => tiltVirtualAxisDefinition.ToString();
        /// <summary>
        /// Moves from the tool (or another camera) to the given camera, keeping the relative
        /// position: the camera's stage position is CameraLeft, CameraRight or Microscope.
        /// </summary>
        void IMoveFromToolToOneOfManyCamerasAndViceVersa.ToRelCameraPosition(CameraPosition enCameraPosition)
        {
            switch (enCameraPosition)
            {
                case CameraPosition.Left:
                    ToStagePosition(StagePosition.CameraLeft);
                    break;
                case CameraPosition.Right:
                    ToStagePosition(StagePosition.CameraRight);
                    break;
                case CameraPosition.Microscope:
                    ToStagePosition(StagePosition.Microscope);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(enCameraPosition), enCameraPosition, "No camera to move to");
            }
        }

        /// <summary>
        /// Moves from the camera the stage is at back to the matching tool position (the camera is
        /// known from the current stage position), as the status bar's camera menu does.
        /// </summary>
        void IMoveFromToolToOneOfManyCamerasAndViceVersa.ToRelToolPosition(CameraPosition enCameraPosition) =>
            MoveFromCameraToRelativeToolPosition(true);

        /// <summary>
        /// The status-bar control that moves the stage between tool and cameras.
        /// </summary>
        System.Windows.UIElement IMoveFromToolToOneOfManyCamerasAndViceVersa.GetUserControlMoveToCamera() =>
            new UserControlStagePositionStatusbarCamera { CoreCondorSigma = this };
    }
}
