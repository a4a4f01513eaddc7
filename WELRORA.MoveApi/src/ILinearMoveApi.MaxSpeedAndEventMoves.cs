using System.Threading;

namespace WELRORA.MoveApi
{
    public partial interface ILinearMoveApi
    {
        /// <summary>
        /// Moves the axis to the position at its maximum speed.
        /// </summary>
        void LinearAxisMoveAbsoluteMaxSpeed(LinearAxis axis, double targetPosition);

        /// <summary>
        /// Moves the axis towards the position at the speed and stops as soon as the event is set
        /// (for example when a sensor changes).
        /// </summary>
        void GoToPositionUntilEvent(LinearAxis axis, double targetPosition, double speed, EventWaitHandle stopConditionEvent, CancellationToken token);
    }
}
