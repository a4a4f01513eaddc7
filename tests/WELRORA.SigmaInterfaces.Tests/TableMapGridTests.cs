/*
 * Interpolates z over a grid spanned by four table corners of different heights, and checks the
 * grid's dimensions, its corners and one midpoint.
 */
using WELRORA.MoveApi;
using Xunit;

namespace WELRORA.SigmaInterfaces.Tests
{
    public class TableMapGridTests
    {
        [Fact]
        public void GridPointsFollowTheFourCornersOfATiltedTable()
        {
            var lowerLeft = new Position(0.0, 0.0, 0.010, 0);
            var lowerRight = new Position(0.020, 0.0, 0.012, 0);
            var upperRight = new Position(0.020, 0.010, 0.016, 0);
            var upperLeft = new Position(0.0, 0.010, 0.010, 0);

            // The grid has 3 points along x and 2 along y; the first index runs along x.
            Position[,] grid = Position.GetAllGridPointsZInterpolation4CornerPoints(lowerLeft, lowerRight, upperRight, upperLeft, 3, 2);

            Assert.Equal(3, grid.GetLength(0));
            Assert.Equal(2, grid.GetLength(1));
            Assert.Equal(lowerLeft, grid[0, 0]);
            Assert.Equal(upperRight, grid[2, 1]);
            // Middle column, upper row: halfway between upper left and upper right.
            Assert.Equal(0.010, grid[1, 1].x, 12);
            Assert.Equal(0.010, grid[1, 1].y, 12);
            // z on the upper edge is halfway between upper left and upper right: (0.010 + 0.016) /
            // 2 = 0.013.
            Assert.Equal(0.013, grid[1, 1].z, 12);
        }
    }
}
