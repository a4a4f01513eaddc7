/*
 * Creates an object from XML: reads a type name, resolves it without throwing, constructs it, lets
 * it read the rest through IXmlSerializable, and returns it as T, or null if it is not one.
 */
using System;
using System.Reflection;
using System.Xml;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.xuEye
{
	internal static class LocalXmlUtils
	{
		public static T Read<T>(XmlReader reader) where T : class
		{
			var typeName = XmlUtils.ReadTypeName(reader);
			var type = Type.GetType(typeName, throwOnError: false);
			// An unresolvable name throws GetTypeException naming this assembly.
			if (type == null)
				throw new GetTypeException(string.Format("Cannot create '{0}' from '{1}'"
					, typeName, Assembly.GetAssembly(typeof(LocalXmlUtils)).FullName));
			var obj = Utils.ConstructObject(type);
			var ixs = (System.Xml.Serialization.IXmlSerializable)obj;
			ixs.ReadXml(reader);
			return obj as T;
		}
	}
}
