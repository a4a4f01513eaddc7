using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interface which must be implemented by a <see cref="IAxisLinear"/> class
    /// </summary>
    [ComVisible(false)]
    public interface IAxisLinear : IAxis
    {
        /// <summary>
        /// Position of the linear axis
        /// </summary>
        double PositionLinear {get;}

        /// <summary>
        /// Set the position of the linear axis
        /// </summary>
        /// <param name="newPos">The new position (between upper and lower limit)</param>
        void SetAbsPositionLinear(double newPos);

        /// <summary>
        /// Set the position of the linear axis
        /// </summary>
        /// <param name="newPos">The new position</param>
        /// <param name="velocity">The velocity with which it will move</param>
        void SetAbsPositionLinear(double newPos, double velocity);

        /// <summary>
        /// The upper limit of the linear axis
        /// </summary>
        double LinearWorkAreaMax { get; }

        /// <summary>
        /// The lower limit of the linear axis
        /// </summary>
        double LinearWorkAreaMin { get; }

        /// <summary>
        /// Speed parameters of the axis
        /// </summary>
        /// <seealso cref="WELRORA.Lib.Axis"/>
        void GetSpeedParameters(out int stepsPerSec, out int timerDividerMinusOne);

        /// <summary>
        /// Convert the position to steps of the axis
        /// </summary>
        /// <returns>Coordinate in steps of the axis.</returns>
        int ConvertPositionToStepsClipped(double pos);

        /// <summary>
        /// The current position of the axis in steps
        /// </summary>
        int PositionInSteps { get;}
    }

}
