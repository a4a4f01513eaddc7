/*
 * Supplies XmlSerializer instances for registered content message types. AddContentTypes registers
 * types and can build their serializers at once; each lookup takes one type or several and can
 * also report the message types included. The NewInstance variants are named for handing out a
 * fresh serializer, and ReflectSubject maps a content type to a subject string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
	interface IXmlSerializationProvider
	{
		void AddContentTypes(IEnumerable<Type> types, Boolean createSerializer = false);
		XmlSerializer GetSerializer(Type contentMessageType, out IEnumerable<Type> includedMessageTypes);
		XmlSerializer GetSerializer(IEnumerable<Type> contentMessageTypes, out IEnumerable<Type> includedMessageTypes);
		XmlSerializer GetSerializer(Type contentMessageType);
		XmlSerializer GetSerializer(IEnumerable<Type> contentMessageTypes);
		XmlSerializer GetSerializerNewInstance(Type contentMessageType);
		XmlSerializer GetSerializerNewInstance(Type contentMessageType, out IEnumerable<Type> includedMessageTypes);
		XmlSerializer GetSerializerNewInstance(IEnumerable<Type> contentMessageTypes);
		XmlSerializer GetSerializerNewInstance(IEnumerable<Type> contentMessageTypes, out IEnumerable<Type> includedMessageTypes);

		String ReflectSubject(Type contentMessageType);
	}
}
