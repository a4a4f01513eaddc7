/*
 * Receives joystick values per motion axis and changes to joystick mapping.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IJoystickEventHandler
    {
        void HandleEventJoystickValue(ExternalMotionPlatformMotionAxes motionAxis, double value);
        void HandleEventJoystickMappingEnabled(bool enabled);
    }
}
