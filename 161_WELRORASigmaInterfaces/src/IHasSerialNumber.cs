/*
 * Exposes a read-only serial number string.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IHasSerialNumber
    {
        string SerialNumber { get; }
    }
}
