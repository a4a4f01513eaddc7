/*
 * Exposes a readable and writable humidity value as a double.
 */
namespace WELRORA.CoreCondorSigma
{
    public interface ISupportsReadingHumidity
    {
        double Humidity { get; set; }
    }
}
