/*
 * Edge handlers for row-by-row walks going down the grid. Moving past the right or left edge steps
 * back inside one row lower and reverses direction, so rows alternate. After the last row the
 * position is out of range and the walk ends.
 */
namespace AutomationModel.Matrices.Moves.Base;

public abstract class HorizontalDownBaseMoveSorter : PathLocationSorter
{
    protected HorizontalDownBaseMoveSorter(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override void OnLeftEdge()
    {
        _currentLocation.x++;
        _currentLocation.y++;
        _pathLocationDirection = PathLocationDirection.Right;
    }

    protected override void OnBottomEdge()
    {
        //Nothing happens here, move is stopped
    }

    protected override void OnRightEdge()
    {
        _currentLocation.x--;
        _currentLocation.y++;
        _pathLocationDirection = PathLocationDirection.Left;
    }

    protected override void OnTopEdge()
    {
        //Nothing happens here, move is stopped
    }
}
