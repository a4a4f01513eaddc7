/*
 * Exposes a readable and writable temperature value as a double.
 */
namespace WELRORA.CoreCondorSigma
{
    public interface ISupportsReadingTemperature
    {
        double Temperature { get; set; }
    }
}
