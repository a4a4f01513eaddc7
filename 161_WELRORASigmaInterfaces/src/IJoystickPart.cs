/*
 * Joystick control per motion axis: enable mapping, enable or subscribe to an axis, and limit its
 * velocity. It also reports whether a hardware interrupt disabled the mapping.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IJoystickPart
    {
        void EnableJoystickMapping(bool enabled);
        void EnableJoystickAxis(ExternalMotionPlatformMotionAxes motionAxis, bool enabled);
        void SubscribeToJoystickInput(ExternalMotionPlatformMotionAxes motionAxis, bool enabled);
        void SetMaxVelocityJoystick(ExternalMotionPlatformMotionAxes motionAxis, double maxVelocity);
        bool WasJoystickMappingDisabledByHardwareInterrupt { get; }
    }
}
