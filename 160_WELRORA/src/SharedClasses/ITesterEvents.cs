using System;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Pause and resume requests raised by the tester (for example from a joystick button) for a
    /// running automation.
    /// </summary>
    public interface ITesterEvents
    {
        event EventHandler PauseRequested;
        event EventHandler ResumeRequested;
    }
}
