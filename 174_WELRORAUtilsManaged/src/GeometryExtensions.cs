using System;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Angles of screen vectors (y pointing down) in degrees.
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// The vector's angle to the x axis in degrees, counter-clockwise as seen on screen: (1, 0)
        /// gives 0 and (0, -1), pointing up, gives 90.
        /// </summary>
        public static double ToAngle(this Vector vector)
        {
            return -Math.Atan2(vector.Y, vector.X) * 180.0 / Math.PI;
        }

        public static double DegreesToRadians(this double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
