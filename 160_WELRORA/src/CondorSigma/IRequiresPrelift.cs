/*
 * Runs a prelift on a tester and measurement unit and returns the resulting measurement.
 */
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public interface IRequiresPrelift
    {
        IMeasurement ExecPrelift(ITester tester, IMeasurementUnit measurementUnit);
    }
}
