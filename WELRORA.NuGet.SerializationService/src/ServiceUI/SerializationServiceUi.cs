/*
 * Turns objects into bytes and back in one of three formats chosen by Initialize, and uses Json
 * until Initialize is called. The file methods only wrap the byte methods, so a file holds exactly
 * the bytes that Serialize<T>(value) returns and is read back through Deserialize<T>(byte[]). The
 * bytes carry no mark of their format, so the format in force when reading must match the one used
 * when writing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using WELRORA.NuGet.SerializationService.Helper;

namespace WELRORA.NuGet.SerializationService.ServiceUI
{
    public class SerializationServiceUi : ISerializationServiceUi
    {
        private SerializationType _serializationType = SerializationType.Json;

        public void Initialize(SerializationType serializationType)
        {
            _serializationType = serializationType;
        }

        public void Serialize<T>(string filePath, T value)
        {
            File.WriteAllBytes(filePath, Serialize(value));
        }

        public byte[] Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                switch (_serializationType)
                {
                    case SerializationType.Xml:
                        // The runtime type of value is used, so a derived object writes its own
                        // members; a null value falls back to T.
                        new XmlSerializer(value?.GetType() ?? typeof(T)).Serialize(stream, value);
                        break;
                    case SerializationType.Binary:
                        // The writer is disposed before ToArray so that its buffered output
                        // reaches the stream; ToArray still works on the MemoryStream after the
                        // writer has closed it.
                        using (var writer = new BsonWriter(stream))
                        {
                            JsonSerializer.CreateDefault().Serialize(writer, value);
                        }
                        break;
                    // Json and any other enum value land here: indented text written through a
                    // StreamWriter, which is UTF-8 by default, and flushed when the writer is
                    // disposed before ToArray.
                    default:
                        using (var writer = new StreamWriter(stream))
                        {
                            JsonSerializer.CreateDefault(new JsonSerializerSettings { Formatting = Formatting.Indented })
                                .Serialize(writer, value);
                        }
                        break;
                }

                return stream.ToArray();
            }
        }

        public T Deserialize<T>(string filePath)
        {
            return File.Exists(filePath) ? Deserialize<T>(File.ReadAllBytes(filePath)) : default(T);
        }

        public T Deserialize<T>(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                switch (_serializationType)
                {
                    case SerializationType.Xml:
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    case SerializationType.Binary:
                        using (var reader = new BsonReader(stream))
                        {
                            return JsonSerializer.CreateDefault().Deserialize<T>(reader);
                        }
                    default:
                        using (var reader = new StreamReader(stream))
                        {
                            return (T)JsonSerializer.CreateDefault().Deserialize(reader, typeof(T));
                        }
                }
            }
        }
    }
}
