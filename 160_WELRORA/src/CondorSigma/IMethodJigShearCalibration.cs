/*
 * Jig shear calibration builds on the calibration method and adds settable touchdown parameters
 * and a jig height.
 */
namespace WELRORA.CondorSigma
{
    using SigmaInterfaces;

    public interface IMethodJigShearCalibration : IMethod, IMethodRequiringBondTester, IBasicMethod, IMethodCalibration, IRequiresPrelift
    {
        TouchdownParameters TouchdownParameters { get; set; }

        double JigHeight { get; set; }
    }
}
