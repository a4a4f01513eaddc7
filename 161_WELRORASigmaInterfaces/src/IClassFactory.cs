/*
 * Reads an object of reference type T from an XML reader.
 */
using System.Xml;

namespace WELRORA.SigmaInterfaces
{
    public interface IClassFactory
    {
        T Read<T>(XmlReader reader) where T : class;
    }
}
