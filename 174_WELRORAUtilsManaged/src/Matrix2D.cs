using System;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A 2x2 matrix for plane rotations of wafer map vectors. Apply multiplies the matrix with a
    /// point taken as a column vector.
    /// </summary>
    public class Matrix2D
    {
        public double M11 { get; }
        public double M12 { get; }
        public double M21 { get; }
        public double M22 { get; }

        public Matrix2D(double m11, double m12, double m21, double m22)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
        }

        /// <summary>
        /// Counter-clockwise rotation by the angle in radians: (1, 0) rotated by pi/2 gives (0, 1).
        /// </summary>
        public static Matrix2D GetRotationMatrix(double angle)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            return new Matrix2D(cos, -sin, sin, cos);
        }

        public Point Apply(Point point)
        {
            return new Point(M11 * point.X + M12 * point.Y, M21 * point.X + M22 * point.Y);
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}; {2}, {3}]", M11, M12, M21, M22);
        }
    }
}
