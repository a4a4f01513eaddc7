/*
 * Adds CurrentForceCountUnNulled to the force reader.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IForceReaderExtended : IForceReader
    {
        double CurrentForceCountUnNulled { get; }

    }
}
