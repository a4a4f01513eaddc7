using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// The interface rotation axis must be implemented by a rotation axis class.
    /// </summary>
    [ComVisible(false)]
    public interface IAxisRotational : IAxis
    {
        /// <summary>
        /// Get the current position of the rotation axis
        /// </summary>
        /// <returns>Current position of the rotation axis</returns>
        double PositionRotational { get;}

        /// <summary>
        /// Set position of the rotational axis.
        /// </summary>
        /// <param name="newPos">The new position for this axis. This position must be between the top and the bottom boundary.</param>
        void SetAbsPositionRotational(double newPos);

        /// <summary>
        /// Set position of the rotational axis.
        /// </summary>
        /// <param name="newPos">The new position for this axis. This position must be between the top and the bottom boundary.</param>
        /// <param name="velocity"> This is the velocity ( displacement unit/sec ) with which the axis moves to the new position.</param>
        void SetAbsPositionRotational(double newPos,double velocity);

        /// <summary>
        /// The upper limit of the rotational axis
        /// </summary>
        double RotationalWorkAreaMax { get; }

        /// <summary>
        /// The lower limit of the rotational axis
        /// </summary>
        double RotationalWorkAreaMin { get; }

    }

}
