using System.ComponentModel.Composition;
using System.Threading;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Clean-up of debris that gathered on a Tcb.
    /// </summary>
    [InheritedExport]
    public interface ICleanDebris
    {
        /// <summary>
        /// Clean the debris from a Tcb by forcing out air with underpressure.
        /// </summary>
        /// <param name="duration">Of cleaning.</param>        
        void BlowDebrisFromSurface(double duration, CancellationToken cancellationToken);
    }
}
