/*
 * Holds the leadframe right-edge position after loading and the last right-edge position.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IHasRightEdgeLeadframePositions
    {
        double PositionRightEdgeLeadframeAfterLoading { get; set; }
        double LastPositionRightEdgeLeadframe { get; set; }
    }
}
