/*
 * Snake order starting top-right: rows go from top to bottom, the first row runs right to left,
 * and each following row is reversed.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.Snake;

public class TopRightToLeftSnakeMove : HorizontalDownBaseMoveSorter
{
    public TopRightToLeftSnakeMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Left;
    protected override PathStartLocation PathStartLocation => Moves.PathStartLocation.TopRight;
}
