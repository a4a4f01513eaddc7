/*
 * Snake order starting bottom-right: rows go from bottom to top, the first row runs right to left,
 * and each following row is reversed.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.Snake;

public class BottomRightToLeftSnakeMove : HorizontalUpBaseMoveSorter
{
    public BottomRightToLeftSnakeMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Left;
    protected override PathStartLocation PathStartLocation => Moves.PathStartLocation.BottomRight;
}
