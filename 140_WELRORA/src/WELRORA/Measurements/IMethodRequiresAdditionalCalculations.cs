/*
 * Declares one hook that takes a force measurement and an evaluator and returns nothing.
 */
using WELRORA.SigmaInterfaces;

namespace WELRORA.Measurements
{
    public interface IMethodRequiresAdditionalCalculations
    {
        void ApplyAdditionalCalculations(MeasurementForce measurement, IEvaluator evaluator);
    }
}
