using System;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using System.Xml;
using System.Reflection;

namespace WELRORA.CondorSigma
{
    public static class LocalXmlUtilsSensorAssemblies
    {
        /// <summary>
        /// Read an instance of Type "T" from an XML file
        /// The instance's concrete type is given by the XmlElement "TypeOfObject" in the xml element for the instance.
        /// The concrete type must inherit from T and actually contain the information of T
        /// </summary>
        /// <typeparam name="T">The instance type of the object</typeparam>
        /// <param name="reader">The reader to read from</param>
        /// <returns>An instance of T</returns>
        public static T Read<T>(XmlReader reader) where T : class
        {
            // The reader must sit on the instance's element, since the concrete type name is read
            // from it first.
            String typeName = XmlUtils.ReadTypeName(reader);
            // Type.GetType resolves a name without an assembly qualifier only in the calling
            // assembly and mscorlib, so other types need an assembly-qualified name.
            Type t = Type.GetType(typeName);
            if (t == null)
            {
                String message = String.Format("Cannot create '{0}' from '{1}'", typeName, Assembly.GetAssembly(typeof(LocalXmlUtilsSensorAssemblies)).FullName);
                throw new GetTypeException(message);
            }
            // The constructed type must implement IXmlSerializable or this cast throws
            // InvalidCastException.
            Object o = Utils.ConstructObject(t);
            ((System.Xml.Serialization.IXmlSerializable)o).ReadXml(reader);
            // If the concrete type does not derive from T, "as" yields null rather than throwing.
            return o as T;
        }
    }
}
