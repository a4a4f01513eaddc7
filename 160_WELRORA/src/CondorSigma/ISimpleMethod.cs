/*
 * Basic method that runs synchronously under a cancellation token and returns a simple
 * measurement.
 */
using System.Threading;

namespace WELRORA.CondorSigma
{
    public interface ISimpleMethod : IBasicMethod
    {
        ISimpleMeasurement Exec(CancellationToken cancellationToken);
    }
}
