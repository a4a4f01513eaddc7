/*
 * Shear method with a settable test distance, shear height, touchdown switch and touchdown
 * parameters.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodShear : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        double TestDistance { get; set; }
        bool EnableTouchdown { get; set; }
        TouchdownParameters TouchdownParameters { get; set; }
        double ShearHeight { get; set; }
    }
}
