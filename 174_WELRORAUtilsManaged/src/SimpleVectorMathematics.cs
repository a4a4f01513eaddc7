using System;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Plane vector maths for aligning wafer maps with the stage.
    /// </summary>
    public static class SimpleVectorMathematics
    {
        /// <summary>
        /// Angle in radians, in (-pi, pi], that turns v1 counter-clockwise onto the direction of v2
        /// (both vectors from the same centre): (1, 0) and (0, 1) give pi/2.
        /// </summary>
        public static double CalculateAngleBetween2PointsOnACircle(Point v1, Point v2)
        {
            double angle = Math.Atan2(v2.Y, v2.X) - Math.Atan2(v1.Y, v1.X);
            if (angle > Math.PI)
                angle -= 2 * Math.PI;
            else if (angle <= -Math.PI)
                angle += 2 * Math.PI;
            return angle;
        }

        /// <summary>Euclidean distance of two points.</summary>
        public static double Distance(Point p1, Point p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
