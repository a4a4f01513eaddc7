using System.Collections.Generic;

namespace WELRORA.MoveApi
{
    public partial interface ILinearMoveApi
    {
        /// <summary>
        /// The joystick speed of each linear axis, in the order of the axes (X first), so that it
        /// can be restored later.
        /// </summary>
        IList<double> GetCurrentJoystickSpeeds();
    }
}
