/*
 * Combines the XML readers for measurements and methods. It adds readers for testers, measurement
 * units, sensor assemblies and errors, each taking an XmlReader and returning the object it reads.
 */
using System.Xml;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    public interface IXmlDeserializationSupport : IXmlDeserializationSupportMeasurement, IXmlDeserializationSupportMethod
    {
        ITester ReadTester(XmlReader reader);
        IMeasurementUnit ReadMeasurementUnit(XmlReader reader);
        ISensorAssembly ReadSensorAssembly(XmlReader reader);
        IError ReadError(XmlReader reader);
    }
}
