/*
 * Sends trigger signals for test start and stop, force exceeded, stop signal received, and sensor
 * temperature too high or back to normal. Each call takes a cancellation token, and
 * implementations are found through MEF as IDoTrigger.
 */
using System.ComponentModel.Composition;
using System.Threading;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(IDoTrigger))]
    public interface IDoTrigger
    {
        void SendTriggerStartTesting(CancellationToken cancellationToken);
        void SendTriggerStopTesting(CancellationToken cancellationToken);
        void SendTriggerForceExceeded(CancellationToken cancellationToken);
        void SendTriggerStopSignalReceived(CancellationToken cancellationToken);
        void SendTriggerSensorTemperatureTooHigh(CancellationToken cancellationToken);
        void SendTriggerSensorTemperatureOk(CancellationToken cancellationToken);
    }
}
