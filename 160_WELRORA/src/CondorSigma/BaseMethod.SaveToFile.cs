using System.IO;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMethod
    {
        /// <summary>
        /// Writes the method setting into the directory as "&lt;Nr&gt; &lt;Name&gt;.xml", in the XML form the
        /// database stores it in (element "Method" with its type), e.g. for the configuration backup.
        /// </summary>
        public static void SaveMethod(IMethod method, string directory)
        {
            string fileName = Path.Combine(directory, Utils.mkValidFileName($"{method.Nr} {method.Name}") + ".xml");
            File.WriteAllText(fileName, XmlUtils.XmlWriteWithTypeInfo("Method", method as IXmlSerializable));
        }
    }
}
