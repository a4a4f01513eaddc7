/*
 * Combines the touchdown, joystick, position, safety and exception handler interfaces, and adds
 * readiness and axis-power events.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IExternalMotionPlatformEventHandler : ITouchdownDetectedEventHandler, IJoystickEventHandler, IPositionEventHandler, IPositionEventHandler2, ISafetyIssuesEventHandler, IExceptionEventHandler
    {
        void HandleEventReadyForConfiguration();
        void HandleEventReadyInitializing();
        void HandleEventAxisPowered(bool allAxesPowered, string msg);
    }
}
