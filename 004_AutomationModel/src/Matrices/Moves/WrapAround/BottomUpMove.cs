/*
 * Visits every column from left to right, each one from the bottom row up. The walk ends after the
 * last column.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.WrapAround;

public class BottomUpMove : VerticalRightBaseMoveSorter
{
    public BottomUpMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathStartLocation  PathStartLocation  => Moves.PathStartLocation.BottomLeft;
    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Up;

    /// <summary>
    /// Passing the top jumps to the bottom row of the next column while keeping the Up direction.
    /// </summary>
    protected override void OnTopEdge()
    {
        _currentLocation.x++;
        _currentLocation.y = _matrixEntry.NrRows - 1;
    }
}
