/*
 * Visits every row from top to bottom, each one from right to left. The walk ends after the last
 * row.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.WrapAround;

public class RightLeftMove : HorizontalDownBaseMoveSorter
{
    public RightLeftMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathStartLocation  PathStartLocation  => Moves.PathStartLocation.TopRight;
    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Left;

    /// <summary>
    /// Passing the left edge returns to the last column on the next row while keeping the Left
    /// direction.
    /// </summary>
    protected override void OnLeftEdge()
    {
        _currentLocation.x = _matrixEntry.NrColumns - 1;
        _currentLocation.y++;
    }
}
