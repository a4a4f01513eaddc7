/*
 * Method with a slope measurement switch and its slope parameters.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodWithSlopeParameters : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        bool MeasureSlope { get; set; }
        DetermineSlope SlopeParameters { get; set; }
    }
}
