/*
 * Creates a measurement unit or a tester from a type name.
 */
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public interface IObjectFactory
    {
        IMeasurementUnit CreateMeasurementUnit(string typeName);
        ITester CreateTester(string typeName);
    }
}
