/*
 * Method with test distance and speed that also reports a probe distance.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodProbe : IMethod, IMethodRequiringBondTester, IBasicMethod, IMethodHasTestDistance, IMethodHasTestSpeed
    {
        double ProbeDistance { get; }
    }
}
