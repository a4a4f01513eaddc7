/*
 * Edge handlers for column-by-column walks moving leftwards, starting Up unless a subclass
 * overrides the direction. Passing the top or bottom edge steps back into the next column to the
 * left and reverses direction. The walk ends once the column index drops below zero.
 */
namespace AutomationModel.Matrices.Moves.Base;

public abstract class VerticalLeftBaseMoveSorter : PathLocationSorter
{
    protected VerticalLeftBaseMoveSorter(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Up;

    #region Directions
    protected override void OnLeftEdge()
    {
        //Nothing happens here, move is stopped
    }

    protected override void OnBottomEdge()
    {
        _currentLocation.x--;
        _currentLocation.y--;
        _pathLocationDirection = PathLocationDirection.Up;

    }

    protected override void OnRightEdge()
    {
        //Nothing happens here, move is stopped
    }

    protected override void OnTopEdge()
    {
        _currentLocation.x--;
        _currentLocation.y++;
        _pathLocationDirection = PathLocationDirection.Down;
    }
    #endregion
}
