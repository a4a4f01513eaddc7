using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// <see cref="XmlUtils.XmlWriteWithTypeInfo(XmlWriter, string, IXmlSerializable)"/> as an
        /// extension of the writer.
        /// </summary>
        public static void XmlWriteWithTypeInfo(this XmlWriter writer, string elementName, IXmlSerializable serializableObject)
        {
            XmlUtils.XmlWriteWithTypeInfo(writer, elementName, serializableObject);
        }

        /// <summary>
        /// Reads an element written by XmlWriteWithTypeInfo: constructs the type it names and lets
        /// it read itself. The type (a full name without assembly) is looked for in this assembly,
        /// in the assembly of T and then in the loaded assemblies; it must be a T and
        /// IXmlSerializable.
        /// </summary>
        public static T Read<T>(this XmlReader reader) where T : class
        {
            var typeName = XmlUtils.ReadTypeName(reader);
            var type = Type.GetType(typeName)
                ?? typeof(T).Assembly.GetType(typeName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new GetTypeException(string.Format("Cannot create '{0}'", typeName));
            if (!typeof(T).IsAssignableFrom(type) || !typeof(IXmlSerializable).IsAssignableFrom(type))
                throw new GetTypeException(string.Format("Type '{0}' is not an {1} of type '{2}'", typeName, typeof(IXmlSerializable).Name, typeof(T).FullName));

            var result = ConstructObject(type);
            ((IXmlSerializable)result).ReadXml(reader);
            return (T)result;
        }
    }
}
