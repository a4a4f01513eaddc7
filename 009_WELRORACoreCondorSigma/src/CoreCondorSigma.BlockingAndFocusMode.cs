using System.Diagnostics;

namespace WELRORA.CoreCondorSigma
{
    // IMove's blocking members and IFocusControlProvider's find-focus mode, which the other
    // partial files do not hold.
    public sealed partial class CoreCondorSigma
    {
        private volatile bool findFocusModeIsActive;

        /// <summary>
        /// Set between StartFindFocusMode and StopFindFocusMode, while a focus search moves Z.
        /// </summary>
        public bool FindFocusModeIsActive => findFocusModeIsActive;

        void IFocusControlProvider.StartFindFocusMode()
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}()");
            findFocusModeIsActive = true;
        }

        void IFocusControlProvider.StopFindFocusMode()
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}()");
            findFocusModeIsActive = false;
        }

        /// <summary>
        /// Tells the DSP that the X and Y stage are blocked in the given direction (a mechanical
        /// stop), the same way a blocked axis of the external motion platform is reported.
        /// </summary>
        void IMove.BlockMoving(ExternalMotionPlatformMotionDirection motDir)
        {
            TesterInterface.MotionDirection blockedDirection = HFMotionDirectionToTesterMotionDirection(motDir);
            SendCommandExternalMotionPlatformAxisBlockedInDirection(MotionAxes.X, blockedDirection);
            SendCommandExternalMotionPlatformAxisBlockedInDirection(MotionAxes.Y, blockedDirection);
        }

        /// <summary>
        /// Reflects a hardware stop of X and Y: each axis is blocked in the direction it last moved.
        /// </summary>
        void IMove.BlockAxisInLastDirection()
        {
            SendCommandExternalMotionPlatformAxisBlockedInDirection(MotionAxes.X, TesterInterface.MotionDirection.CurrentMotion);
            SendCommandExternalMotionPlatformAxisBlockedInDirection(MotionAxes.Y, TesterInterface.MotionDirection.CurrentMotion);
        }
    }
}
