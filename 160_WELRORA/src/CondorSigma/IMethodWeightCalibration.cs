/*
 * Weight calibration method that also reports a maximum lift distance.
 */
namespace WELRORA.CondorSigma
{
    using SigmaInterfaces;

    public interface IMethodWeightCalibration : IMethod, IMethodRequiringBondTester, IBasicMethod, IMethodCalibration, IRequiresPrelift
    {
        double MaxLiftDistance { get; }
    }

}
