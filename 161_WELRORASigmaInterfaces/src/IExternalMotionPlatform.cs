/*
 * External motion platform with motion and joystick parts. It registers an event handler, clears
 * alarms and enables axes, exits, and handles a touchdown abort.
 */
using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(IExternalMotionPlatform))]
    public interface IExternalMotionPlatform : IMotionPart, IJoystickPart
    {
        /// <summary>
        /// Passed with in, so the callee cannot reassign the caller's reference.
        /// </summary>
        void SetEventHandler(in IExternalMotionPlatformEventHandler externalMotionPlatformEventHandler);
        void Exit();
        void ClearAlarmAndEnableAxes();
        void HandleStatusAbortedBecauseOfTouchdown(bool enableJoysticks);
    }
}
