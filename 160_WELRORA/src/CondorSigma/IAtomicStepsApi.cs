/*
 * Runs a method and returns its measurement, either with an evaluator or with prelift and
 * calibration flags.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public interface IAtomicStepsApi
  {
    IMeasurement ExecMethod(IMethod method, IEvaluator evluator, bool recordFullGraph = false);
    IMeasurement ExecMethod(IMethod method, bool prelift, bool forceGaugeCalibrationMode = false, bool recordFullGraph = false);
  }
}
