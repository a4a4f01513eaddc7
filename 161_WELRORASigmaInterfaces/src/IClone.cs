/*
 * Returns a copy typed as object, so callers must cast it.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IClone
    {
        object Clone();
    }
}
