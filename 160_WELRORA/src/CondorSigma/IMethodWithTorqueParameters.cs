/*
 * Method with an arm length and a switch for measuring torque.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodWithTorqueParameters : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        double ArmLength { get; set; }
        bool MeasureTorque { get; set; }
    }
}
