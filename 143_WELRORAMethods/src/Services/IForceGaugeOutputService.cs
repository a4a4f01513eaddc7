using System.Collections.Generic;
using System.Threading;
using WELRORA.Methods.Model;
using WELRORA.Methods.UIServices;
using WELRORA.UtilsManaged;

namespace WELRORA.Methods.Services
{
    /// <summary>
    /// Reads a force gauge: nulls it, and reads it on a background task until the token is
    /// cancelled, appending each reading (in newton) to the list and showing it on the monitor.
    /// The unit is the one the gauge is set to, where the gauge does not say it itself.
    /// </summary>
    public interface IForceGaugeOutputService
    {
        void PerformForceGaugeNulling(ISerialPortSettings serialportsettings);
        void PerformForceGaugeMeasurements(ISerialPortSettings serialportsettings, ForceGaugeMonitorService monitorforcegauge, CancellationToken cancelationtoken, List<ForceGaugeMeasurements> forcegaugemeasurements, EnUnitQuantity unit);
    }
}
