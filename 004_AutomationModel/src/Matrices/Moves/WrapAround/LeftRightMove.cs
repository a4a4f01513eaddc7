/*
 * Visits every row from top to bottom, each one from left to right. The walk ends after the last
 * row.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.WrapAround;

public class LeftRightMove : HorizontalDownBaseMoveSorter
{
    public LeftRightMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathStartLocation  PathStartLocation  => Moves.PathStartLocation.TopLeft;
    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Right;

    /// <summary>
    /// Passing the right edge returns to column zero on the next row while keeping the Right
    /// direction.
    /// </summary>
    protected override void OnRightEdge()
    {
        _currentLocation.x = 0;
        _currentLocation.y++;
    }
}
