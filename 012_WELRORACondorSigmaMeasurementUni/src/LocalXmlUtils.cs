using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Extension of <see cref="XmlUtils"/> for the types of this assembly.
    /// </summary>
    internal static class LocalXmlUtils
    {
        /// <summary>
        /// Reads the type name (written by XmlUtils.XmlWriteWithTypeInfo), constructs an object of
        /// that type and lets it read itself.
        /// </summary>
        public static T Read<T>(XmlReader reader) where T : class
        {
            string typeName = XmlUtils.ReadTypeName(reader);
            Type typeToConstruct = Type.GetType(typeName);
            if (typeToConstruct == null)
            {
                string assemblyName = Assembly.GetAssembly(typeof(LocalXmlUtils)).FullName;
                throw new GetTypeException($"Cannot create '{typeName}' from '{assemblyName}'");
            }
            if (!typeof(T).IsAssignableFrom(typeToConstruct) || !typeof(IXmlSerializable).IsAssignableFrom(typeToConstruct))
            {
                throw new GetTypeException($"Type '{typeName}' is not an XML serializable '{typeof(T).FullName}'");
            }

            object retVal = Utils.ConstructObject(typeToConstruct);
            ((IXmlSerializable)retVal).ReadXml(reader);
            return retVal as T;
        }
    }
}
