using System;
using WELRORA.TesterInterface;

namespace WELRORA.EasyJoysticks
{
    /// <summary>
    /// One joystick button went down (Pressed) or up again; Btns holds its bit as the firmware numbers it.
    /// </summary>
    public class BtnPressedEventArgs : EventArgs
    {
        public BtnPressedEventArgs(JoystickButtons btns, bool pressed)
        {
            Btns = btns;
            Pressed = pressed;
        }

        public JoystickButtons Btns { get; }

        public bool Pressed { get; }
    }
}
