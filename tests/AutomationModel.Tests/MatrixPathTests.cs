/*
 * Checks that MatrixPathCalculator.SortLocations puts matrix cells in the order its TypePathSorter
 * names, and that MatrixStorage hands out random rows. The Path helper builds every cell of a
 * columns-by-rows grid and sorts the cells through a calculator made from a stub entry that
 * carries only the grid size. It joins the result into "x,y" pairs, so each expected path fits in
 * one string. The second namespace checks that ShuffleRowStorage gives out each row of
 * RandomizedRows once and then throws.
 */
using System.Linq;
using AutomationModel.Matrices;
using Xunit;

namespace AutomationModel.Tests
{
    public class MatrixPathTests
    {
        /// <summary>
        /// A stub entry that gives the calculator nothing but the two sizes the tests set.
        /// </summary>
        private class Matrix : IMatrixEntry
        {
            public int NrRows { get; set; }
            public int NrColumns { get; set; }
        }

        /// <summary>All cells of a columns x rows matrix, as "x,y" in the order the path visits them.</summary>
        private static string Path(int columns, int rows, TypePathSorter type)
        {
            // The query lists the cells column by column, x outer and y inner. For 3 x 2 that is
            // 0,0 0,1 1,0 1,1 2,0 2,1, the same as the TopDown expectation, so every other case
            // shows that the sort reorders the cells.
            var cells = from x in Enumerable.Range(0, columns) from y in Enumerable.Range(0, rows) select new MatrixLocation(x, y);
            var sorted = new MatrixPathCalculator(new Matrix { NrColumns = columns, NrRows = rows }).SortLocations(cells, type);
            return string.Join(" ", sorted.Select(l => l.X + "," + l.Y));
        }

        [Theory]
        // snake: rows, start corner and first direction
        [InlineData(TypePathSorter.TopLeftToRight, "0,0 1,0 2,0 2,1 1,1 0,1")]
        [InlineData(TypePathSorter.BottomRightToLeft, "2,1 1,1 0,1 0,0 1,0 2,0")]
        // snake: columns
        [InlineData(TypePathSorter.TopLeftDown, "0,0 0,1 1,1 1,0 2,0 2,1")]
        // wrap-around: each row or column starts again at the same side
        [InlineData(TypePathSorter.LeftRight, "0,0 1,0 2,0 0,1 1,1 2,1")]
        [InlineData(TypePathSorter.RightLeft, "2,0 1,0 0,0 2,1 1,1 0,1")]
        [InlineData(TypePathSorter.TopDown, "0,0 0,1 1,0 1,1 2,0 2,1")]
        public void PathVisitsEveryCellInTheOrderOfItsType(TypePathSorter type, string expected)
        {
            // The grid has 3 columns and 2 rows, six cells. For TopLeftToRight, row 0 runs 0..2
            // left to right and row 1 comes back from 2 to 0.
            Assert.Equal(expected, Path(3, 2, type));
        }

        [Fact]
        public void EmptyMatrixGivesNoPositions()
        {
            // With no cells, string.Join returns the empty string, so no path exists at all.
            Assert.Equal("", Path(0, 0, TypePathSorter.TopLeftToRight));
        }

        [Fact]
        public void OnlyTheGivenCellsAreVisitedAndEqualCellsAreEqual()
        {
            var calculator = new MatrixPathCalculator(new Matrix { NrColumns = 3, NrRows = 2 });
            var sorted = calculator.SortLocations(new[] { new MatrixLocation(0, 1), new MatrixLocation(2, 0) }, TypePathSorter.TopLeftToRight);
            // Only the two given cells come back, and (2,0) in row 0 comes before (0,1) in row 1.
            // The comparison relies on MatrixLocation instances with equal coordinates being
            // equal.
            Assert.Equal(new[] { new MatrixLocation(2, 0), new MatrixLocation(0, 1) }, sorted);
            // A null set of locations gives null back, not an exception.
            Assert.Null(calculator.SortLocations(null, TypePathSorter.TopLeftToRight));
        }
    }
}

namespace AutomationModel.Tests
{
    public class MatrixStorageTests
    {
        [Fact]
        public void RandomRowsAreHandedOutOnceEachThenTheEmptyPoolThrows()
        {
            var storage = new MatrixStorage { RandomizedRows = new System.Collections.Generic.List<int> { 0, 1, 2 } };
            var rows = new[] { storage.ShuffleRowStorage(), storage.ShuffleRowStorage(), storage.ShuffleRowStorage() };
            // The rows come out in random order, so only the set handed out is compared, after
            // sorting.
            Assert.Equal(new[] { 0, 1, 2 }, rows.OrderBy(r => r));
            // A fourth call on the emptied pool of three throws ArgumentOutOfRangeException.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => storage.ShuffleRowStorage());
        }
    }
}
