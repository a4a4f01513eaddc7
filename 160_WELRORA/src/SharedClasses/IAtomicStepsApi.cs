using System;
using System.Threading.Tasks;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Both overloads return a pair whose first item is the success flag; the measurement may be
    /// null, so callers must check it before use.
    /// </summary>
    public interface IAtomicStepsApi
    {
        /// <summary>
        /// Measures a method and returns its measurement.
        /// </summary>
        /// <param name="method">The method to perform.</param>
        /// <returns>Tuple of result (bool) and measurement result (measurement could be null)</returns>
        /// <param name="recordFullGraph"></param>
        Task<Tuple<bool, IMeasurement>> ExecMethodAsync(IMethod method, IEvaluator evaluator, bool recordFullGraph = false);
        /// <summary>
        /// Measures a method and returns its measurement.
        /// </summary>
        /// <param name="method">The method to perform.</param>
        /// <param name="prelift">Performes a step over the product before the shear, may be required when the tester is in pull mode.</param>
        /// <returns>Tuple of result (bool) and measurement result (measurement could be null)</returns>
        /// <param name="forceGaugeCalibrationMode">True if force gauge must be calibrated before start measurement, otherwise false.</param>
        /// <param name="recordFullGraph"></param>
        Task<Tuple<bool, IMeasurement>> ExecMethodAsync(IMethod method, bool prelift, bool forceGaugeCalibrationMode = false, bool recordFullGraph = false);
    }
}
