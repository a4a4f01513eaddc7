namespace WELRORA.Methods
{
    /// <summary>
    /// A live display of the force gauge: the last reading as text, and whether the gauge is being
    /// read.
    /// </summary>
    public interface IMonitorForceGauge
    {
        string ForceGaugeForce { get; set; }
        bool IsMeasuring { get; set; }
    }
}
