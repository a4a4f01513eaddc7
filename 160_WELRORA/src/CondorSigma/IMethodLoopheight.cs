/*
 * Auto-hook method that also reports a loop height.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodLoopheight : IMethodAutoHook, IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        double LoopHeight { get; }
    }
}
