using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace WELRORA.MoveApi
{
    /// <summary>
    /// A position of the stage: X, Y, Z in meters and the P (rotation) axis in degrees.
    /// </summary>
    [Serializable]
    public class Position : BaseXYZPVector
    {
        public Position()
        {
        }

        public Position(double x, double y, double z, double p) : base(x, y, z, p)
        {
        }

        /// <summary>
        /// Copies the components the other vector has (X, Y, and Z and P where present).
        /// </summary>
        public Position(BaseXYVector other) : base(other)
        {
        }

        public new static Position FromXml(XmlReader reader)
        {
            var position = new Position();
            position.ReadXml(reader);
            return position;
        }

        /// <summary>
        /// Sum of two positions on all four axes (e.g. a relative move added to a start).
        /// </summary>
        public static Position Add(Position a, Position b)
        {
            return new Position(a.x + b.x, a.y + b.y, a.z + b.z, a.p + b.p);
        }

        /// <summary>
        /// Difference a - b on all four axes.
        /// </summary>
        public static Position Subtract(Position a, Position b)
        {
            return new Position(a.x - b.x, a.y - b.y, a.z - b.z, a.p - b.p);
        }

        /// <summary>
        /// The position moved by a linear offset (X, Y, Z); P is kept.
        /// </summary>
        public static Position AddOffset(Position position, BasePELVILIAVector offset)
        {
            return new Position(position.x + offset.x, position.y + offset.y, position.z + offset.z, position.p);
        }

        /// <summary>
        /// The position moved back by a linear offset (X, Y, Z); P is kept.
        /// </summary>
        public static Position SubtractOffset(Position position, BasePELVILIAVector offset)
        {
            return new Position(position.x - offset.x, position.y - offset.y, position.z - offset.z, position.p);
        }

        /// <summary>
        /// Straight distance between two positions over the linear axes X, Y and Z.
        /// </summary>
        public static double Distance(Position a, Position b)
        {
            return Distance(a, b, new[] { LinearAxis.X, LinearAxis.Y, LinearAxis.Z });
        }

        /// <summary>
        /// Straight distance between two positions over the given linear axes only (e.g. only Z
        /// for a pull test).
        /// </summary>
        public static double Distance(Position a, Position b, IEnumerable<LinearAxis> axes)
        {
            return Distance(a, b, axes, out _, out _, out _);
        }

        /// <summary>
        /// As <see cref="Distance(Position, Position, IEnumerable{LinearAxis})"/>, also giving the
        /// distance along each axis (0 for an axis that is not counted).
        /// </summary>
        public static double Distance(Position a, Position b, IEnumerable<LinearAxis> axes, out double xDistance, out double yDistance, out double zDistance)
        {
            var counted = axes?.ToList() ?? new List<LinearAxis>();
            xDistance = counted.Contains(LinearAxis.X) ? Math.Abs(b.x - a.x) : 0.0;
            yDistance = counted.Contains(LinearAxis.Y) ? Math.Abs(b.y - a.y) : 0.0;
            zDistance = counted.Contains(LinearAxis.Z) ? Math.Abs(b.z - a.z) : 0.0;
            return Math.Sqrt(xDistance * xDistance + yDistance * yDistance + zDistance * zDistance);
        }

        /// <summary>
        /// The points of a grid of <paramref name="columns"/> × <paramref name="rows"/> spanned by
        /// the lower-left, lower-right and upper-left corners, indexed [column, row]. X, Y and Z
        /// follow the plane through the three corners; P is that of the lower-left corner.
        /// </summary>
        public static Position[,] GetAllGridPointsSimpleZInterpolation3CornerPoints(Position lowerLeft, Position lowerRight, Position upperLeft, int columns, int rows)
        {
            var grid = new Position[columns, rows];
            for (int column = 0; column < columns; column++)
            {
                double u = Fraction(column, columns);
                for (int row = 0; row < rows; row++)
                {
                    double v = Fraction(row, rows);
                    grid[column, row] = new Position(
                        lowerLeft.x + u * (lowerRight.x - lowerLeft.x) + v * (upperLeft.x - lowerLeft.x),
                        lowerLeft.y + u * (lowerRight.y - lowerLeft.y) + v * (upperLeft.y - lowerLeft.y),
                        lowerLeft.z + u * (lowerRight.z - lowerLeft.z) + v * (upperLeft.z - lowerLeft.z),
                        lowerLeft.p);
                }
            }

            return grid;
        }

        /// <summary>
        /// The points of a grid of <paramref name="columns"/> × <paramref name="rows"/> between four
        /// corners, indexed [column, row]. X, Y and Z are interpolated bilinearly, so the grid
        /// follows a table that is not flat; P is that of the lower-left corner.
        /// </summary>
        public static Position[,] GetAllGridPointsZInterpolation4CornerPoints(Position lowerLeft, Position lowerRight, Position upperRight, Position upperLeft, int columns, int rows)
        {
            var grid = new Position[columns, rows];
            for (int column = 0; column < columns; column++)
            {
                double u = Fraction(column, columns);
                for (int row = 0; row < rows; row++)
                {
                    double v = Fraction(row, rows);
                    double wLowerLeft = (1 - u) * (1 - v), wLowerRight = u * (1 - v), wUpperRight = u * v, wUpperLeft = (1 - u) * v;
                    grid[column, row] = new Position(
                        wLowerLeft * lowerLeft.x + wLowerRight * lowerRight.x + wUpperRight * upperRight.x + wUpperLeft * upperLeft.x,
                        wLowerLeft * lowerLeft.y + wLowerRight * lowerRight.y + wUpperRight * upperRight.y + wUpperLeft * upperLeft.y,
                        wLowerLeft * lowerLeft.z + wLowerRight * lowerRight.z + wUpperRight * upperRight.z + wUpperLeft * upperLeft.z,
                        lowerLeft.p);
                }
            }

            return grid;
        }

        /// <summary>
        /// Where index lies between the first (0) and the last (1) of count points; 0 for a
        /// single point.
        /// </summary>
        private static double Fraction(int index, int count)
        {
            return count > 1 ? (double)index / (count - 1) : 0.0;
        }
    }
}
