/*
 * Exposes a read-only X and Y offset, both doubles.
 */
namespace WELRORA.CoreCondorSigma
{
    public interface IFiducialOffetProvider
    {
        double OffsetX { get; }
        double OffsetY { get; }
    }
}
