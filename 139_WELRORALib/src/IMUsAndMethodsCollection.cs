/*
 * Exposes the measurement units paired with their methods, a check for emptiness and the first
 * unit.
 */
using System.Collections.Generic;

namespace WELRORA.Lib
{
    public interface IMUsAndMethodsCollection
    {
        ICollection<MUAndMethods> GetMUsAndMethods();
        bool IsNullOrEmpty();
        IBaseMeasurementUnit GetFirstMu();
    }
}
