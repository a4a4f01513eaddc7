/*
 * Method with a touchdown switch and the touchdown parameters it uses.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodTouchdown : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        bool EnableTouchdown { get; set; }
        TouchdownParameters TouchdownParameters { get; set; }
    }
}
