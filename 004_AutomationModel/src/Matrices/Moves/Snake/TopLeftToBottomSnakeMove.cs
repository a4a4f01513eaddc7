/*
 * Snake order starting top-left: columns go from left to right, the first column runs top to
 * bottom, and each following column is reversed.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.Snake;

public class TopLeftToBottomSnakeMove : VerticalRightBaseMoveSorter
{
    public TopLeftToBottomSnakeMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Down;
    protected override PathStartLocation PathStartLocation => Moves.PathStartLocation.TopLeft;
}
