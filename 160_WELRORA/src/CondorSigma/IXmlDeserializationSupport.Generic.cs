/*
 * Reads one object of type T from an XmlReader.
 */
using System.Xml;

namespace WELRORA.CondorSigma
{
    public interface IXmlDeserializationSupport<T>
    {
        T Read(XmlReader reader);
    }

}
