using System;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// The arrow buttons of the on-screen jog panels; several may be pressed at once.
    /// </summary>
    [Flags]
    public enum ArrowButtons
    {
        None = 0,
        Left = 1 << 0,
        Right = 1 << 1,
        Back = 1 << 2,
        Front = 1 << 3,
        Up = 1 << 4,
        Down = 1 << 5,
        CW = 1 << 6,
        CCW = 1 << 7,
        LeftUp = 1 << 8,
        LeftDown = 1 << 9,
        Z = 1 << 10,
        C = 1 << 11,
    }

    /// <summary>
    /// The arrow buttons pressed on a jog panel.
    /// </summary>
    public class ArrowBtnPressedEventArgs : EventArgs
    {
        public ArrowBtnPressedEventArgs(ArrowButtons arrowButtons)
        {
            ArrowButtons = arrowButtons;
        }

        public ArrowButtons ArrowButtons { get; }
    }
}
