using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.IO.Compression;
using System.Security.Cryptography;

namespace WELRORA.UtilsManaged
{
	/// <summary>
	/// Static helpers for writing and reading IXmlSerializable objects tagged with a "type"
	/// attribute, plus cached XmlSerializer reads and signed, compressed export and import.
	/// </summary>
	public static class XmlUtils
	{
		// used for signing
		private static HashAlgorithm hashAlgorithm = SHA512.Create();

        // a very efficient cache of serializers, which provides about 10-fold speedup in reading predefined types a large number of times
        // for some reason, XmlSerializer constructor caches serializers, whose constructors take XmlAttributeOverrides, but not those which don't
        // otherwise, for large number of file reading multiplied by the number of calls of each user test, the deserialization slows down from
        // ~10 ms to several hundred milliseconds, which, in its turn, affects the user App.Current.Dispatcher thread (for WPF) and causes tests to fail
        // also some strange hangs up which affect only User App.Current.Dispatcher (because it uses Hwnd's)
        private static Dictionary<Type, XmlSerializer> cacheOfXmlSerializers = new Dictionary<Type, XmlSerializer>();

        // caches of serializers with overrides
        private static Dictionary<Type, XmlSerializer> cacheOfXmlSerializersWithOverrides = new Dictionary<Type, XmlSerializer>();

		// reads type name (if element is empty, "")
		public static string ReadTypeName(XmlReader reader)
		{
			// Positions the reader on the element, so the attributes examined below belong to it.
			reader.MoveToContent();
			if (reader.HasAttributes)
			{
				// check where
				while (reader.MoveToNextAttribute())
				{
					var name = reader.Name;
					// Only the first attribute is examined: if it is not "type", the method throws
					// rather than going on to the next one, so "type" must be written first.
					switch (name)
					{
						case "type":
							return reader.Value;
					}
					throw new GetTypeException(string.Format("{0} = '{1}'", "elementName", name));
				}
			}
			else
				throw new GetTypeException("element has no attributes");
			// should never happen
			throw new GetTypeException();
		}

		public static void XmlWriteWithTypeInfo(XmlWriter writer, string elementName, IXmlSerializable serializableObject)
		{
			writer.WriteStartElement(elementName);
			// The full type name lets ReadTypeName recover which class to construct when reading
			// the element back.
			writer.WriteAttributeString("type", serializableObject.GetType().FullName);
			serializableObject.WriteXml(writer);
			writer.WriteEndElement(); // elementName
		}

		public static string XmlWriteWithTypeInfo(string elementName, IXmlSerializable serializableObject)
		{
			StringBuilder sb = new StringBuilder();
			using (var writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings)) // to preclude wrong settings
			{
				XmlWriteWithTypeInfo(writer, elementName, serializableObject);
			}
			return sb.ToString();
		}

		public static byte[] XmlWriteWithTypeInfoToByteArray(string elementName, IXmlSerializable serializableObject)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (var writer = XmlWriter.Create(memoryStream, Utils.MyXmlWriterSettings)) // to preclude wrong settings
				{
					XmlWriteWithTypeInfo(writer, elementName, serializableObject);
				}
				// ToArray is taken after the writer has been disposed, so all buffered output has
				// already been flushed into the stream.
				return memoryStream.ToArray();
			}
		}

		public static void XmlWriteWithTypeInfoFile(string fileName, string rootElementName, IXmlSerializable serializableObject, bool compress)
		{
			if (compress)
			{
				// The ".gz" suffix is appended here, so callers pass the name without it and
				// readers must add it themselves.
				fileName += ".gz";
				Trace.WriteLine("Saving '" + rootElementName + "' into '" + fileName + "'");
				using (FileStream ofs = File.Create(fileName))
				using (GZipStream zip_ofs = new GZipStream(ofs, CompressionMode.Compress))
				using (XmlWriter writer = XmlWriter.Create(zip_ofs, Utils.MyXmlWriterSettings))
				{
					XmlWriteWithTypeInfo(writer, rootElementName, serializableObject);
				}
			}
			else
				XmlWriteWithTypeInfoFile(fileName, rootElementName, serializableObject);
		}

		public static void XmlWriteWithTypeInfoFile(string file, string rootElementName, IXmlSerializable serializableObject)
		{
			Trace.WriteLine("Saving '" + rootElementName + "' into '" + file + "'");
			using (XmlWriter writer = XmlWriter.Create(file, Utils.MyXmlWriterSettings))
			{
				XmlWriteWithTypeInfo(writer, rootElementName, serializableObject);
			}
		}

		// helps to handle unhandled elements: throws or simply skips them depending on the settings
		public static void HandleUnhandledElement(XmlReader reader, string elementName, MemberInfo type, bool throwException = false, bool logError = true)
		{
			// With throwException false, the whole element is consumed and the reader is left on
			// its end tag; logError is never used.
			if (throwException)
				throw new UtilsManagedException("No such element '" + elementName + "' in type '" + type.Name + "'", UtilsManagedApplicationErrors.ReadXmlError);
			// either skips unknown element
			if (reader.NodeType == XmlNodeType.Element)
				using (var subtree = reader.ReadSubtree())
					while (subtree.Read()) { }
			else
				reader.ReadString();
		}

		/// <summary>
		// reads xml until the corresponding EndElement is encountered skipping empty elements and elements that read as XmlNodeType.EndElement
		/// </summary>
		public static void ReadXml(XmlReader reader, Action<XmlReader,string> readXmlElement)
		{
			// note that an empty element responds to some readers as NodeType.EndElement instead of IsEndElement
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Empty elements are skipped without calling readXmlElement, so a handler
						// is never invoked for an element such as <X/>.
						if (!reader.IsEmptyElement)
						{
							var elementName = reader.Name;
							// The handler must consume the whole element; otherwise the next Read
							// lands inside it and its EndElement ends this loop too early.
							readXmlElement(reader, elementName); // all reading functions skip an element besides reading
						}
						break;
					case XmlNodeType.EndElement:
						// we are done here
						reader.ReadEndElement();
						return;
				}
			}
		}

        public static byte[] GetConfiguration(Action<XmlWriter> writeXml, string rootElement = null)
        {
            // ConformanceLevel.Auto lets writeXml emit several top-level elements when rootElement
            // is null.
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                NewLineOnAttributes = true,
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Auto,
                OmitXmlDeclaration = true, // to speed it up
                CloseOutput = false
            };

            // 1. first save xml settings to string
            StringBuilder sb = new StringBuilder();
            string xmlString;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                if (rootElement != null)
                    writer.WriteStartElement(rootElement);
                writeXml(writer);
                if (rootElement != null)
                    writer.WriteEndElement();
            }
            xmlString = sb.ToString();

            // 2. return it as byte array
            return Encoding.UTF8.GetBytes(xmlString);
        }

        public static void SetConfiguration(byte[] bytes, Action<XmlReader> readXml, string rootElement = null)
        {
            using (var stream = new MemoryStream(bytes))
            {
                var settings = new XmlReaderSettings()
                {
                    ConformanceLevel = rootElement == null ? ConformanceLevel.Fragment : ConformanceLevel.Document,
                };
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    if (rootElement != null)
                        reader.ReadStartElement(rootElement);

                    readXml(reader);

                    // The end tag is read only if readXml left the reader on it, so a reader that
                    // already consumed it does not trigger a second read.
                    if (rootElement != null && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
            }
        }

        // serializes a list of objects and compares them to the original ones obeying the following 3 conditions:
        // (a) x = read(write(x))
        // (b) write(read(z)) =~ z
        // (c) read(write(read(z))) = read(z)
        public static bool ReadWriteCompare<T>(IEnumerable<T> objects) where T : new()
        {
            foreach (var obj in objects)
            {
                if (!ReadWriteCompare(obj))
                    return false;
            }
            return true; // every element is matched
        }

        // serializes an object and compares with to the original one obeying condition (a)
        // (a) x = read(write(x))
        public static bool ReadWriteCompare<T>(T obj) where T : new()
        {
            // this function will write into this file and read from it
            var file = Utils.GetTempFileName(".xml");
            // If T does not implement IXmlSerializable, the cast gives null and the write fails;
            // the same applies to the ReadXml cast below.
            XmlUtils.XmlWriteWithTypeInfoFile(file, "Root", obj as IXmlSerializable);

            // now, read this file
            var readBack = new T();
            using (XmlReader reader = XmlReader.Create(file))
            {
                (readBack as IXmlSerializable).ReadXml(reader);
            }

            // check results
            bool result = obj.Equals(readBack);
            // delete the temporary file
            File.Delete(file);

            return result;
        }

        public static void ExportCompressSignWithPrivateKey(IXmlSerializable xmlSerializableThing, string nameRootElement,
            string path, string keyFile)
        {
            // 1. serialize to memory
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(ms, Utils.MyXmlWriterSettings))
                {
                    writer.WriteStartElement(nameRootElement);
                    xmlSerializableThing.WriteXml(writer);
                    writer.WriteEndElement();
                }

                // 2. compress
                var compressedArray = ms.ToArray().compress();

                // 3. read a private key
                var rsaKey = UtilsCryptoSign.GetPrivateKey(keyFile);

                // 4. sign the hash
                var signature = UtilsCryptoSign.SignData(hashAlgorithm, compressedArray, rsaKey);

                // 5. concatenate everything
                var combined = new List<byte>();
                // File layout: a 4-byte signature length in machine byte order, then the
                // signature, then the signed compressed XML.
                combined.AddRange(BitConverter.GetBytes(signature.Length));
                combined.AddRange(signature);
                combined.AddRange(compressedArray);

                // 6. write to file
                File.WriteAllBytes(path, combined.ToArray());

                // 7. report
                Utils.ReportProgress($"Configuration exported to '{path}'");
            }
        }

        // throws UtilsManagedException when fails
        public static void VerifySignatureDecompressImportWithPublicKey(IXmlSerializable xmlSerializableThing,
            string path, string pathPub)
        {
            // 1. read the file
            var arr = File.ReadAllBytes(path);

            // 2. read the signature and decompress
            var collection = arr;
            int offset = 0;
            // Fewer than 4 bytes makes ToInt32 throw ArgumentException instead of
            // UtilsManagedException.
            int lengthOfSignature = BitConverter.ToInt32(collection, offset);
            offset += 4;
            // A negative length read from the file throws OverflowException here, before the size
            // check.
            byte[] signature = new byte[lengthOfSignature];
            if (collection.Length - offset < signature.Length)
                throw new UtilsManagedException($"'{path}' is too small ({collection.Length} bytes) to contain anything useful", 
                    UtilsManagedApplicationErrors.DecompressionError);
            Buffer.BlockCopy(collection, offset, signature, 0, signature.Length);
            offset += signature.Length;

            // 3. read the bulk of the file into compresseArray
            byte[] compressedArray = new byte[arr.Length - offset];
            Buffer.BlockCopy(collection, offset, compressedArray, 0, compressedArray.Length);

            // 4. read the public key
            var rsaKey = UtilsCryptoSign.GetPublicKey(pathPub);

            // 5. check integrity
            if (!UtilsCryptoSign.VerifyData(hashAlgorithm, compressedArray, signature, rsaKey))
                throw new UtilsManagedException($"'{path}' has not been correctly signed",
                    UtilsManagedApplicationErrors.SigningError);

            // 6. unzip the thing
            var bytes = compressedArray.decompress();

            // 7. read from the memory
            using (MemoryStream ms2 = new MemoryStream(bytes))
            using (XmlReader reader = XmlReader.Create(ms2))
            {
                xmlSerializableThing.ReadXml(reader);
            }

            // 8. report
            Utils.ReportProgress($"Configuration imported from '{path}'");
        }

        // reads a list of something 
        // adds T items to list
        public static List<T> ReadListItems<T>(XmlReader reader, string nameOfClass)  where T : new()
		{
			List<T> list = new List<T>();
			// Consumes child elements until the parent's end tag; each child must be named
			// nameOfClass and its ReadXml must consume the whole element.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
                        string nameOfElement = reader.Name;
                        if (nameOfElement != nameOfClass)
                            throw new XmlUtilsException($"element '{nameOfElement}' not expected", UtilsManagedApplicationErrors.XmlElementNotFound);
						var item = new T();
                        var iser = item as IXmlSerializable;
                        if (iser != null)
						{
                            iser.ReadXml(reader);
							list.Add(item); // add to return list
						}
                        else
                            throw new XmlUtilsException($"element '{nameOfElement}' not IXmlSerializable", 
                                UtilsManagedApplicationErrors.ItemNotIXmlSerializable);
						break;
					case XmlNodeType.EndElement:
                        reader.ReadEndElement(); // finish reading this element
						return list;
				}
			}
			// Reached only if the input ends before the parent's end tag.
			throw new XmlUtilsException("Unexpected situation", UtilsManagedApplicationErrors.UnExpectedXmlErrorSituation);
		}

        /// <summary>
        /// Read an XML file.
        /// </summary>
        /// <typeparam name="T">the type of arbitrary class to deserialize the file into</typeparam>
        /// <param name="file">the name of the file to read from</param>
        /// <returns>T</returns>
        public static T XmlRead<T>(string file)
        {
            return XmlRead<T>(file, (XmlAttributeOverrides)null);
        }

        // just like XmlRead<T>(string) but with overrides
        public static T XmlRead<T>(string file, XmlAttributeOverrides overrides)
        {
            Trace.WriteLine($"XmlRead('{file}')");
            var type = typeof(T);
            XmlSerializer serializer;
            // The cache is keyed by type only, so the overrides given on the first call for a type
            // are reused for every later call, even with different overrides.
            if (!cacheOfXmlSerializersWithOverrides.TryGetValue(type, out serializer))
            {
                // create a deserializer and initialize/construct objects
                serializer = new XmlSerializer(type, overrides);
                cacheOfXmlSerializersWithOverrides.Add(type, serializer);
            }
            using (var reader = XmlReader.Create(file))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Returns default(T) when no type is recognised or the XML fails to parse; in the latter
        /// case the file is deleted.
        /// </summary>
        public static T DeserializeFile<T>(string fileName, IEnumerable<Type> possibleTypes)
        {
            Trace.WriteLine($"Reading '{fileName}' ...");
            try
            {
                var type = Utils.GetTypeFromFile(fileName, possibleTypes);
                if (type != null)
                {
                    XmlSerializer serializer;
                    // Dictionary access is not synchronised, so these caches assume calls come
                    // from a single thread.
                    if (!cacheOfXmlSerializers.TryGetValue(type, out serializer))
                    {
                        // create a deserializer and initialize/construct objects
                        serializer = new XmlSerializer(type, (XmlAttributeOverrides)null);
                        cacheOfXmlSerializers.Add(type, serializer);
                    }
                    using (var reader = XmlReader.Create(fileName))
                    {
                        return (T)serializer.Deserialize(reader);
                    }
                }
            }
            // caused by encountering an unknown element in the file
            // in this case we delete the file
            catch (Exception e) when (e is XmlException || e.InnerException is XmlException)
            {
                e.HandleException(false);
                try
                {
                    Trace.WriteLine($"Deleting '{fileName}'");
                    // Deleting the unreadable file means the next start begins without it instead
                    // of failing again on it.
                    File.Delete(fileName);
                }
                catch (Exception ee)
                {
                    ee.HandleException(false);
                }
            }
            // the caller must be able to recover gracefully
            return default(T);
        }

        /// <summary>
        /// Deserializes the given XML file into an instance of the given T class, keeping a backup copy of the file.
        /// If neither the file nor its backup copy exists, default(T) is returned.
        /// </summary>
        /// <typeparam name="T">Parent class name</typeparam>
        /// <param name="file">The name of the file</param>
        /// <returns></returns>
        public static T SafeReadXmlFile<T>(string file)
        {
            // for storing and reading back
            string bkXmlFile = Path.ChangeExtension(file, ".bk.xml");

            // read the file: if it is there, always use it
            if (File.Exists(file))
            {
                FileInfo f = new FileInfo(file);
                // even though the file exists, it may have 0 length
                if (f.Length > 0)
                {
                    // An exception from XmlRead propagates here and the backup is not tried; the
                    // backup is used only when the file is absent or empty.
                    var obj = XmlRead<T>(file);

                    // can't copy in this case
                    try
                    {
                        // The backup is refreshed only after a successful read, so it always holds
                        // the last readable version.
                        File.Copy(file, bkXmlFile, true);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        e.HandleException(false);
                        // could be copying to a read-only file
                        var attributes = File.GetAttributes(file);
                        if (attributes.HasFlag(FileAttributes.ReadOnly))
                            Trace.WriteLine($"Cannot copy '{file}' to '{bkXmlFile}' since the latter is set to be read-only");
                    }

                    // return whatever has been read from the xml file
                    return obj;
                }
                else
                {
                    Trace.WriteLine($"Deleting '{file}', which is empty");
                    // A zero-length file is deleted so the backup is used now and on later starts.
                    File.Delete(file);
                }
            }

            Trace.WriteLine($"Cannot open '{file}'");

            // if xml file cannot be read, try to fix by finding a bk file
            if (File.Exists(bkXmlFile))
            {
                return XmlRead<T>(bkXmlFile);
            }

            // we have to return something, so return default construct
            return default(T);
        }

        // Type must be in work directory or somewhere there, so that it can be found by Reflection when deserializing
        public static T XmlRead<T>(string fileName, IEnumerable<Type> possibleTypes) where T : IXmlSerialize
        {
            try
            {
                var type = Utils.GetTypeFromFile(fileName, possibleTypes);
                if (type != null)
                {
                    // Only types with a public parameterless constructor can be read; others give
                    // default(T).
                    ConstructorInfo cit = type.GetConstructor(Type.EmptyTypes);

                    // execute the copied construtor for class type : type
                    if (cit != null)
                    {
                        // Argument is empty because the constructor we chose has no parameters!  
                        var instance = cit.Invoke(null);

                        if (instance != null)
                        {
                            // we check the cast type explicitly in case the class inherits
                            // other interfaces, so that the objects there are also created
                            var xmlSerialize = instance as IXmlSerialize;
                            if (xmlSerialize != null)
                            {
                                // The instance only acts as a reader; the object returned by its
                                // XmlRead is what the caller receives.
                                return (T)xmlSerialize.XmlRead(fileName);
                            }
                        }
                    }
                }

                // could not have been read
                return default(T);
            }
            catch (Exception e)
            {
                // Every failure is logged and swallowed, so callers must treat default(T) as "not
                // read".
                e.HandleException(false);
            }

            // means that the call was made improperly
            return default(T);
        }

    }

    public class XmlUtilsException : UtilsManagedException
    {
        public XmlUtilsException(string s, UtilsManagedApplicationErrors error) : base(s, error) { }
    }
}
