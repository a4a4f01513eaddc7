/*
 * Method that runs asynchronously on a tester and measurement unit, yields a list of measurements
 * and can report several objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public interface IMethodMultiMeasurement
    {
        Task<List<IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit);
        bool MultipleObjects { get; }
    }
}
