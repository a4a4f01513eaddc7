/*
 * Snake order from the bottom-right corner: columns go right to left, and the first column goes
 * up, a direction taken from the base class.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.Snake;

public class BottomRightToUpSnakeMove : VerticalLeftBaseMoveSorter
{
    public BottomRightToUpSnakeMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathStartLocation PathStartLocation => Moves.PathStartLocation.BottomRight;
}
