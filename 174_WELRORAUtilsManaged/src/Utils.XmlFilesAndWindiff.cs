using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Deserializes an XML document held in a string. A document that does not fit T throws
        /// InvalidOperationException.
        /// </summary>
        public static T XmlReadFromText<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>Deserializes the XML file at <paramref name="path"/>.</summary>
        public static T FromFile<T>(string path)
        {
            return XmlUtils.XmlRead<T>(path);
        }

        /// <summary>Serializes <paramref name="obj"/> into the XML file at <paramref name="path"/>.</summary>
        public static void ToFile(string path, object obj)
        {
            XmlWrite(path, obj, null, null);
        }

        /// <summary>Shows the differences of two files in the WinDiff tool.</summary>
        public static void Windiff(string file1, string file2)
        {
            Process.Start("windiff.exe", "\"" + file1 + "\" \"" + file2 + "\"");
        }
    }
}
