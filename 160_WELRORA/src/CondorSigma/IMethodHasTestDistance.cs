/*
 * Method that reports a read-only test distance.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodHasTestDistance
    {
        double TestDistance { get; }
    }
}
