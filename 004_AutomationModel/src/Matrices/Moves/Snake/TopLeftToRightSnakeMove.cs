/*
 * Snake order starting top-left: rows go from top to bottom, the first row runs left to right, and
 * each following row is reversed.
 */
using AutomationModel.Matrices.Moves.Base;

namespace AutomationModel.Matrices.Moves.Snake;

public class TopLeftToRightSnakeMove : HorizontalDownBaseMoveSorter
{
    public TopLeftToRightSnakeMove(MatrixPathCalculator pathMatrixCalculator) : base(pathMatrixCalculator)
    {
    }

    protected override PathLocationDirection PathLocationDirection => Moves.PathLocationDirection.Right;
    protected override PathStartLocation PathStartLocation => Moves.PathStartLocation.TopLeft;
}
