/*
 * Snake order starting bottom-left: rows go from bottom to top, the first row runs left to right,
 * and each following row is reversed.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.Snake;

public class BottomLeftToRightSnakeMove : HorizontalUpBaseMoveSorter
{
    public BottomLeftToRightSnakeMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Right;
    protected override PathStartLocation PathStartLocation => Moves.PathStartLocation.BottomLeft;
}
