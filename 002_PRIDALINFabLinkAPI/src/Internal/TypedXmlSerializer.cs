/*
 * Converts message objects of one type to XML strings and back with a single XmlSerializer built
 * in the constructor. The optional root-name constructor swaps the type's root element name and
 * drops namespaces. Deserializing blank text or failing input yields a new T rather than an
 * exception.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal
{
	internal class TypedXmlSerializer<T> : IXmlSerializer<T> where T : new()
	{
		private readonly XmlSerializer serializer;

		public TypedXmlSerializer()
		{
			this.serializer = new XmlSerializer(typeof(T));
		}

		public TypedXmlSerializer(string rootElementName)
		{
			this.serializer = new XmlSerializer(typeof(T), CreateAttributeOverrides(rootElementName));
		}

		public string Serialize(T message)
		{
			StreamReader streamReader = null;
			MemoryStream memoryStream = null;

			try
			{
				memoryStream = new MemoryStream();
				this.serializer.Serialize(memoryStream, message);
				// Rewinds after writing so the reader starts at the beginning; otherwise ReadToEnd
				// would return an empty string.
				memoryStream.Seek(0, SeekOrigin.Begin);
				streamReader = new StreamReader(memoryStream);
				return streamReader.ReadToEnd();
			}
			finally
			{
				streamReader?.Dispose();
				memoryStream?.Dispose();
			}
		}

		public T Deserialize(XmlReader xmlReader)
		{
			try
			{
				return (T) this.serializer.Deserialize(xmlReader);
			}
			catch
			{
				// Every deserialization error is swallowed, so callers cannot tell bad XML from an
				// empty message.
				return new T();
			}
		}

		public T Deserialize(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return new T();
			}

			using (var tr = new StringReader(text))
			using (var reader = XmlReader.Create(tr))
			{
				return Deserialize(reader);
			}
		}

		private static XmlAttributeOverrides CreateAttributeOverrides(string rootElementName)
		{
			var overrides = new XmlAttributeOverrides();

			// Clears namespaces on both type and root.
			var attributes = new XmlAttributes
			{
				XmlType = new XmlTypeAttribute
				{
					Namespace = string.Empty
				},

				XmlRoot = new XmlRootAttribute
				{
					ElementName = rootElementName,
					Namespace = string.Empty,
					IsNullable = false
				}
			};

			overrides.Add(typeof(T), attributes);

			return overrides;
		}
	}
}
