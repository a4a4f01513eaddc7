/*
 * Reads a measurement from an XmlReader.
 */
using System.Xml;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    public interface IXmlDeserializationSupportMeasurement
    {
        IMeasurement ReadMeasurement(XmlReader reader);
    }
}
