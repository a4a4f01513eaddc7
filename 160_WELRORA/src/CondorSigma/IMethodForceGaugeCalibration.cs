/*
 * Force gauge calibration method with a prelift. It has a lift detection switch, a setpoint
 * setter, an initialisation call and a touchdown setup that takes a force range.
 */
namespace WELRORA.CondorSigma
{
    using SigmaInterfaces;

    public interface IMethodForceGaugeCalibration : IMethod, IMethodRequiringBondTester, IBasicMethod, IRequiresPrelift
    {
        bool EnableLiftDetection{ get; }
        void SetSetPointValue(double setpointvalue);
        void Init();
        void InitTouchdown(bool touchdown, double forcerange);
    }
}
