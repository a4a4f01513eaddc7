/*
 * Method that carries settable auto-hook parameters.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodAutoHook : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        AutoHookParameters AutoHookParameters { get; set; }
    }
}
