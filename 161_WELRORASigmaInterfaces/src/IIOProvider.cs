/*
 * Base for I/O providers, identified by a type name.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IIOProvider
    {
        string TypeName { get; }
    }
}
