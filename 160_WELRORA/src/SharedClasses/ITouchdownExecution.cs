using System.Threading;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Lowers the sensor until it lands on the surface with the given touchdown parameters.
    /// </summary>
    public interface ITouchdownExecution
    {
        void FindSurface(TouchdownParameters touchdownParameters, CancellationToken cancellationToken);
    }
}
