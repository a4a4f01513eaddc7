using AutomationModel.Matrices.Moves;
using AutomationModel.Matrices.Moves.Snake;
using AutomationModel.Matrices.Moves.WrapAround;
using System.Collections.Generic;

namespace AutomationModel.Matrices
{
    /// <summary>
    /// Calculates a path in a matrix using a <see cref="PathLocationSorter"/>.
    /// </summary>
    public class MatrixPathCalculator
    {
        /// <summary>
        /// The underlying storage.
        /// </summary>
        private readonly MatrixLocation[,] _matrix;

        /// <summary>
        /// A matrix with elements in it.
        /// </summary>
        public IMatrixEntry MatrixEntry { get; private set; }

        /// <summary>
        /// Creates a new <see cref="MatrixPathCalculator"/>.
        /// </summary>
        /// <param name="matrixEntry">A matrix with elements in it.</param>
        public MatrixPathCalculator(IMatrixEntry matrixEntry)
        {
            MatrixEntry = matrixEntry;
            // Storage is indexed [row, column], that is [y, x], and is sized once from the entry
            // here.
            _matrix = new MatrixLocation[MatrixEntry.NrRows, MatrixEntry.NrColumns];
        }

        /// <summary>
        /// Gets the matrix location at the specified coordinate.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <returns>The matrix location.</returns>
        public MatrixLocation GetLocation(int x, int y)
        {
            // The arguments come as x then y, but the storage is [y, x]. A position that no
            // SortLocations call has filled returns null, and a position outside the grid throws.
            return _matrix[y, x];
        }

        /// <summary>
        /// Sorts the locations of the matrix.
        /// </summary>
        /// <param name="locations">The locations of the matrix.</param>
        /// <param name="typePathSorter">The type of sorter to be used on the locations of the matrix.</param>
        /// <returns>
        /// A list of sorted locations according the given matrix type.
        /// </returns>
        public IReadOnlyList<MatrixLocation> SortLocations(IEnumerable<MatrixLocation> locations, TypePathSorter typePathSorter)
        {
            // A null input gives null, not an empty list.
            if (locations is null)
            {
                return null;
            }

            // Locations are written into the grid and are never cleared, so they remain for later
            // calls. With a duplicate X and Y, the last one wins.
            foreach (var location in locations)
            {
                _matrix[location.Y, location.X] = location;
            }

            // The sorter receives this calculator and reads the grid through it, so the grid must
            // be filled before GetSortedLocations runs.
            var sorter = CreatePathLocationSorter(typePathSorter);
            return sorter.GetSortedLocations();
        }

        private PathLocationSorter CreatePathLocationSorter(TypePathSorter typePathSorter)
        {
            PathLocationSorter sorter;

            switch (typePathSorter)
            {
                case TypePathSorter.TopLeftToRight:
                    sorter = new TopLeftToRightSnakeMove(this);
                    break;
                case TypePathSorter.TopRightToLeft:
                    sorter = new TopRightToLeftSnakeMove(this);
                    break;
                case TypePathSorter.TopLeftDown:
                    sorter = new TopLeftToBottomSnakeMove(this);
                    break;
                case TypePathSorter.TopRightDown:
                    sorter = new TopRightToBottomSnakeMove(this);
                    break;
                case TypePathSorter.BottomLeftToRight:
                    sorter = new BottomLeftToRightSnakeMove(this);
                    break;
                case TypePathSorter.BottomRightToLeft:
                    sorter = new BottomRightToLeftSnakeMove(this);
                    break;
                case TypePathSorter.BottomLeftUp:
                    sorter = new BottomLeftToUpSnakeMove(this);
                    break;
                case TypePathSorter.BottomRightUp:
                    sorter = new BottomRightToUpSnakeMove(this);
                    break;
                case TypePathSorter.TopDown:
                    sorter = new TopDownMove(this);
                    break;
                case TypePathSorter.BottomUp:
                    sorter = new BottomUpMove(this);
                    break;
                case TypePathSorter.LeftRight:
                    sorter = new LeftRightMove(this);
                    break;
                case TypePathSorter.RightLeft:
                    sorter = new RightLeftMove(this);
                    break;
                default:
                    // Any TypePathSorter value not listed above throws.
                    throw new System.ArgumentOutOfRangeException(nameof(typePathSorter));
            }

            return sorter;
        }
    }
}
