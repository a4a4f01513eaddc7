namespace WELRORA.EasyJoysticks
{
    /// <summary>
    /// Marks a device that holds joystick properties (the tester core lists it among its roles).
    /// </summary>
    public interface IJoystickPropertyProvider
    {
    }
}
