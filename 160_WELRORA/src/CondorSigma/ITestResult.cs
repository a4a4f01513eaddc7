/*
 * Test result with a type and a value that can be read from and written to XML.
 */
using System.Xml;

namespace WELRORA.CondorSigma
{
    public interface ITestResult
    {
        TestResultType TestResultType { get; }
        double Value { get; }
        void ReadXml(XmlReader reader);
        void WriteXml(XmlWriter writer);
    }
}
