/*
 * Snake order starting bottom-left: columns go from left to right, the first column runs bottom to
 * top, and each following column is reversed.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.Snake;

public class BottomLeftToUpSnakeMove : VerticalRightBaseMoveSorter
{
    public BottomLeftToUpSnakeMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Up;
    protected override PathStartLocation PathStartLocation => Moves.PathStartLocation.BottomLeft;
}
