/*
 * Rebuilds an object from XML in three steps: a type name is read from the reader, that type is
 * resolved with Type.GetType and constructed, and the new object then reads its own content
 * through IXmlSerializable.ReadXml from the same reader.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
	static class LocalXmlUtils
	{
		public static T Read<T>(XmlReader reader)
			where T : class
		{
			string assemblyQualifiedName = XmlUtils.ReadTypeName(reader);
			Type deserializedType = Type.GetType(assemblyQualifiedName);
			if (deserializedType == null)
			{
				throw new GetTypeException($"Cannot create '{assemblyQualifiedName}' from '{typeof(LocalXmlUtils).Assembly.FullName}'");
			}

			object serializableObject = Utils.ConstructObject(deserializedType);

			((IXmlSerializable)serializableObject).ReadXml(reader);

			// The `as` cast returns null when the constructed type is not a T.
			return serializableObject as T;
		}
	}
}
