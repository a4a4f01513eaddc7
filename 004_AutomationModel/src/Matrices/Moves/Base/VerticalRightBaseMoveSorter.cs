/*
 * Edge handlers for column-by-column walks moving rightwards. Passing the bottom edge moves onto
 * the last row of the next column and turns Up. Passing the top edge moves onto row zero of the
 * next column and turns Down. The walk ends once the column index reaches NrColumns.
 */
namespace AutomationModel.Matrices.Moves.Base;

public abstract class VerticalRightBaseMoveSorter : PathLocationSorter
{
    protected VerticalRightBaseMoveSorter(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    #region Directions
    protected override void OnLeftEdge()
    {
        _currentLocation.x++;
        _currentLocation.y++;
        _pathLocationDirection = PathLocationDirection.Right;
    }

    protected override void OnBottomEdge()
    {
        _currentLocation.x++;
        _currentLocation.y--;
        _pathLocationDirection = PathLocationDirection.Up;
    }

    protected override void OnRightEdge()
    {
        _currentLocation.x++;
        _currentLocation.y--;
        _pathLocationDirection = PathLocationDirection.Left;
    }

    protected override void OnTopEdge()
    {
        _currentLocation.x++;
        _currentLocation.y++;
        _pathLocationDirection = PathLocationDirection.Down;
    }
    #endregion
}
