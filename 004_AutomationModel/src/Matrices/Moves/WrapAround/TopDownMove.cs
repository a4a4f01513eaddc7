/*
 * Visits every column from left to right, each one from the top row down. The walk ends after the
 * last column.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.WrapAround;

public class TopDownMove : VerticalRightBaseMoveSorter
{
    public TopDownMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathStartLocation  PathStartLocation  => Moves.PathStartLocation.TopLeft;
    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Down;

    /// <summary>
    /// Passing the bottom returns to row zero of the next column while keeping the Down direction.
    /// </summary>
    protected override void OnBottomEdge()
    {
        _currentLocation.x++;
        _currentLocation.y = 0;
    }
}
