using System;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Concentricity correction of the rotational (P) axis: the tool tip sits at the offset
    /// <c>cc</c> from the rotation axis (at p = 0), so turning P by p degrees moves the tip by
    /// R(p)·cc − cc. Apply maps a position as the user means it (tip at x, y) to the raw stage
    /// position that puts the tip there; ApplyReverse maps a raw stage position back.
    /// </summary>
    internal static class ConcentricityCorrection
    {
        /// <summary>
        /// +1 when the first linear axis moves the head, −1 when it moves the sample.
        /// </summary>
        public static int MathematicalAxisInvertedSign { get; set; } = 1;

        public static Position Apply(Position position, IHasPAxis sensorWithPAxis)
        {
            return Apply(position, sensorWithPAxis.Axis.ConcentricityCorrectionVector);
        }

        public static Position ApplyReverse(Position position, IHasPAxis sensorWithPAxis)
        {
            return ApplyReverse(position, sensorWithPAxis.Axis.ConcentricityCorrectionVector);
        }

        public static Position Apply(Position position, BaseXYVector cc)
        {
            return Shift(position, cc, -1);
        }

        public static Position ApplyReverse(Position position, BaseXYVector cc)
        {
            return Shift(position, cc, +1);
        }

        private static Position Shift(Position position, BaseXYVector cc, int direction)
        {
            var result = new Position(position.x, position.y, position.z, position.p);
            if (cc == null)
            {
                return result;
            }

            double angle = position.p * Math.PI / 180.0;
            double dx = cc.x * Math.Cos(angle) - cc.y * Math.Sin(angle) - cc.x;
            double dy = cc.x * Math.Sin(angle) + cc.y * Math.Cos(angle) - cc.y;
            result.x += direction * MathematicalAxisInvertedSign * dx;
            result.y += direction * MathematicalAxisInvertedSign * dy;
            return result;
        }
    }
}
