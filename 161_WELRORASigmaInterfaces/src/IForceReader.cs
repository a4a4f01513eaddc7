/*
 * Force reader that gives the current force and its accuracy in bits.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IForceReader : IRawForceCountReader
    {
        int AccuracyInBits { get; }
        double CurrentForce { get; }
    }
}
