/*
 * Per-measurement parameters of a method, shown in a WPF element for a given tester. They travel
 * as a byte array that can be read and written back. The array can also be checked for whether the
 * test should run, and the parameters can be restored.
 */
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public interface IMethodParametersForOneMeasurement
    {
        UIElement GetUIMethodParametersForOneMeasurement(ITester tester);
        byte[] GetMethodParametersForOneMeasurement();
        void SetMethodParametersForOneMeasurement(byte[] parametersforonemeasurement);
        bool ShouldTestBePerformedFromMethodParametersForOneMeasurement(byte[] parametersForOneMeasurement);
        void Restore();
    }
}
