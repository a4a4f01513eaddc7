/*
 * Produces an ordered list of matrix locations by walking a grid one cell at a time. A subclass
 * fixes the starting corner, the first direction and what happens at each edge. The base steps one
 * cell in the current direction, checks whether that step left the grid, and if so calls the
 * matching edge handler, which may move the position back inside and change direction. Any
 * position outside the grid ends the walk, so a handler that does nothing stops it.
 */
using System;
using System.Collections.Generic;

namespace AutomationModel.Matrices.Moves
{
    public abstract class PathLocationSorter
    {
        protected readonly IMatrixEntry _matrixEntry;
        private readonly MatrixPathCalculator _pathMatrixCalculator;
        protected PathLocationDirection _pathLocationDirection;
        protected (int x, int y) _currentLocation;

        protected abstract void OnLeftEdge();
        protected abstract void OnRightEdge();
        protected abstract void OnBottomEdge();
        protected abstract void OnTopEdge();

        protected abstract PathStartLocation PathStartLocation { get; }
        protected abstract PathLocationDirection PathLocationDirection { get; }

        /// <summary>
        /// The abstract properties are read here, in the base constructor, before any derived
        /// constructor body runs, so overrides must not rely on derived instance state.
        /// </summary>
        public PathLocationSorter(MatrixPathCalculator pathMatrixCalculator)
        {
            _matrixEntry = pathMatrixCalculator.MatrixEntry;
            _pathMatrixCalculator = pathMatrixCalculator;
            _pathLocationDirection = PathLocationDirection;
            _currentLocation = SetStartingPosition(PathStartLocation);
        }

        /// <summary>
        /// An unknown start value falls back to the top-left corner. With zero rows or columns the
        /// start is out of range, and the walk returns no locations.
        /// </summary>
        private (int x, int y) SetStartingPosition(PathStartLocation pathStartLocation)
        {
            return pathStartLocation switch
            {
                PathStartLocation.TopLeft     => (0, 0),
                PathStartLocation.TopRight    => (_matrixEntry.NrColumns - 1, 0),
                PathStartLocation.BottomLeft  => (0, _matrixEntry.NrRows - 1),
                PathStartLocation.BottomRight => (_matrixEntry.NrColumns - 1, _matrixEntry.NrRows - 1),
                _                             => (0, 0)
            };
        }            
        private (bool, MatrixLocation) ProcessStep()
        {
            if (!ValidateCurrentPosition(_currentLocation))
                return (false, null);

            var location = _pathMatrixCalculator.GetLocation(_currentLocation.x, _currentLocation.y);
            MoveToNext();
            CheckForEdges();

            return (true, location);
        }

        protected virtual void MoveToNext()
        {
            var (x, y) = _currentLocation;
            _currentLocation = _pathLocationDirection switch
            {
                PathLocationDirection.Left  => (x - 1, y),
                PathLocationDirection.Right => (x + 1, y),
                PathLocationDirection.Up    => (x, y - 1),
                PathLocationDirection.Down  => (x, y + 1),
                _                           => _currentLocation
            };
        }

        private void CheckForEdges()
        {
            var (x, y) = _currentLocation;

            // Outside the Down and Right cases, y1 and x1 simply equal y and x, so Left and Up
            // fire at -1. Down and Right fire once y reaches NrRows or x reaches NrColumns. Each
            // handler runs after the step that went past the edge.
            int y1 = _pathLocationDirection == PathLocationDirection.Down ? _matrixEntry.NrRows - Math.Abs(y) : _matrixEntry.NrRows - (_matrixEntry.NrRows - y);
            int x1 = _pathLocationDirection == PathLocationDirection.Right ? _matrixEntry.NrColumns - Math.Abs(x) : _matrixEntry.NrColumns - (_matrixEntry.NrColumns - x);

            var action = _pathLocationDirection switch
            {
                PathLocationDirection.Left  => x1 < 0 ? () => OnLeftEdge() : (Action)(() => { }),
                PathLocationDirection.Right => x1 < 1 ? () => OnRightEdge() : (Action)(() => { }),
                PathLocationDirection.Up    => y1 < 0 ? () => OnTopEdge() : (Action)(() => { }),
                PathLocationDirection.Down  => y1 < 1 ? () => OnBottomEdge() : (Action)(() => { }),
                _                           => () => { }
            };

            action();
        }

        /// <summary>
        /// Example with HorizontalDownBaseMoveSorter handlers on 3 columns by 2 rows, starting
        /// top-left going right: (0,0), (1,0), (2,0) are visited. Then (3,0) triggers the right
        /// edge and becomes (2,1) going left, giving (2,1), (1,1), (0,1). Next, (-1,1) becomes
        /// (0,2), which ends the walk. The position is never reset, so a second call returns an
        /// empty list.
        /// </summary>
        public IReadOnlyList<MatrixLocation> GetSortedLocations()
        {
            var sortedLocations = new List<MatrixLocation>();

            bool notFinished = true;
            while (notFinished)
            {
                var (continueProcess, location) = ProcessStep();
                notFinished = continueProcess;
                // Null locations from GetLocation are skipped without ending the walk.
                if (notFinished && location != null)
                {
                    sortedLocations.Add(location);
                }
            }

            return sortedLocations;
        }

        /// <summary>
        /// True only for 0 &lt;= x &lt; NrColumns and 0 &lt;= y &lt; NrRows.
        /// </summary>
        private bool ValidateCurrentPosition((int, int) currentLocation)
        {
            var (x, y) = currentLocation;

            int yDistance = _matrixEntry.NrRows - Math.Abs(y);
            int xDistance = _matrixEntry.NrColumns - Math.Abs(x);

            return yDistance > 0 && xDistance > 0 && y >= 0 && x >= 0;
        }        
    }
}
