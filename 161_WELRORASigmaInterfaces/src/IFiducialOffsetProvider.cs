/*
 * Provides X and Y fiducial offsets.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IFiducialOffsetProvider
    {
        double OffsetX { get; }
        double OffsetY { get; }
    }
}
