/*
 * Snake order starting top-right: columns go from right to left, the first column runs top to
 * bottom, and each following column is reversed.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.Snake;

public class TopRightToBottomSnakeMove : VerticalLeftBaseMoveSorter
{
    public TopRightToBottomSnakeMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Down;
    protected override PathStartLocation PathStartLocation => Moves.PathStartLocation.TopRight;
}
