/*
 * Method with a surface shape as its parameters and a switch for measuring pressure.
 */
using WELRORA.Shapes;

namespace WELRORA.CondorSigma
{
    public interface IMethodWithSurfaceParameters : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        IShape SurfaceParameters { get; set; }
        bool MeasurePressure { get; set; }
    }
}
