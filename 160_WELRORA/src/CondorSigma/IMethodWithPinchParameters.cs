/*
 * Object that exposes its pinch parameters.
 */
using WELRORA.Methods;

namespace WELRORA.CondorSigma
{
    public interface IMethodWithPinchParameters
    {
        PinchParameters PinchParameters { get; }
    }
}
