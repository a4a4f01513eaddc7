/*
 * Reads a method from an XmlReader.
 */
using System.Xml;

namespace WELRORA.CondorSigma
{
    public interface IXmlDeserializationSupportMethod
    {
        IMethod ReadMethod(XmlReader reader);
    }
}
