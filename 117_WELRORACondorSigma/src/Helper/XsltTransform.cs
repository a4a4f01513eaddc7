using System.Xml.Xsl;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Turns an XML file into another file (e.g. the configuration report into HTML) with an XSLT
    /// stylesheet.
    /// </summary>
    public static class XsltTransform
    {
        public static void ApplyTransform(string xsltFile, string xmlFile, string outputFile)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xsltFile);
            transform.Transform(xmlFile, outputFile);
        }
    }
}
