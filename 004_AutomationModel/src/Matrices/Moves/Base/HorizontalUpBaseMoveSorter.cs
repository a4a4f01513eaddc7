/*
 * Edge handlers for row-by-row walks going up the grid. Moving past the right or left edge steps
 * back inside one row higher and reverses direction, so rows alternate. Once the row index drops
 * below zero the walk ends.
 */
namespace AutomationModel.Matrices.Moves.Base;

public abstract class HorizontalUpBaseMoveSorter : PathLocationSorter
{
    protected HorizontalUpBaseMoveSorter(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override void OnLeftEdge()
    {
        _currentLocation.x++;
        _currentLocation.y--;
        _pathLocationDirection = PathLocationDirection.Right;
    }

    protected override void OnBottomEdge()
    {
        //Nothing happens here, move is stopped
    }

    protected override void OnRightEdge()
    {
        _currentLocation.x--;
        _currentLocation.y--;
        _pathLocationDirection = PathLocationDirection.Left;
    }

    protected override void OnTopEdge()
    {
        //Nothing happens here, move is stopped
    }
}
