/*
 * Method that exposes its graph peak finder.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodWithPeakFinder : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        GraphPeakFinder PeakFinder { get; }
    }
}
