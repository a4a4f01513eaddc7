using System;

namespace WELRORA.MoveApi
{
    /// <summary>
    /// Raised by the tester when the stage has moved; carries the new position.
    /// </summary>
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }
}
