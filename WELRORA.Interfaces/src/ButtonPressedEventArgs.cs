using System;

namespace WELRORA.Interfaces
{
    /// <summary>
    /// Raised by a human input device (joystick) when one of its buttons is pressed; the event the
    /// device raises tells which button it was.
    /// </summary>
    public class ButtonPressedEventArgs : EventArgs
    {
    }
}
