/*
 * Reads one object from XML whose concrete type is named in the XML itself, instead of being fixed
 * by the caller. The type must derive from T and implement IXmlSerializable, and it then reads its
 * own content from the same reader.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
	public static class LocalXmlUtils
	{
		public static T Read<T>(XmlReader reader) where T : class
		{
			var xmlType = XmlUtils.ReadTypeName(reader);
			// Type.GetType resolves an assembly-qualified name, or otherwise looks only in the
			// calling assembly and mscorlib. That is why the error names this class's assembly.
			var typeInfo = Type.GetType(xmlType);
			if (typeInfo == null)
			{
				throw new GetTypeException(string.Format("Cannot create '{0}' from '{1}'", xmlType, Assembly.GetAssembly(typeof(LocalXmlUtils)).FullName));
			}
			if (!typeof(T).IsAssignableFrom(typeInfo) || !typeof(IXmlSerializable).IsAssignableFrom(typeInfo))
			{
				throw new GetTypeException(string.Format("Type '{0}' is not an {1} of type '{2}'", xmlType, typeof(IXmlSerializable).Name, typeof(T).FullName));
			}

			object result = UtilsManaged.Utils.ConstructObject(typeInfo);
			((IXmlSerializable)result).ReadXml(reader);

			return result as T;
		}
	}
}
