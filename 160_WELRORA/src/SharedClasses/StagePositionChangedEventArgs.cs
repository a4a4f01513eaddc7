/*
 * Event arguments carrying a stage position to handlers, fixed once by the constructor.
 */
using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public class StagePositionChangedEventArgs : EventArgs
    {
        public readonly StagePosition StagePosition;

        public StagePositionChangedEventArgs(StagePosition stagePosition)
        {
            StagePosition = stagePosition;
        }
    }
}
