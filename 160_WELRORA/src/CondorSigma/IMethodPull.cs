/*
 * Auto-hook method with a settable test distance and a read-only loop height.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodPull : IMethodAutoHook, IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        double TestDistance { get; set; }
        double LoopHeight { get; }
    }
}
