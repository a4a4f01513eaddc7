/*
 * Method that reports a read-only test speed.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodHasTestSpeed
    {
        double TestSpeed { get; }
    }
}
