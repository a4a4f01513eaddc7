/*
 * Turns commands into byte payloads and payloads into events by reflection, and holds no state
 * beyond its constants. EncodeCommand takes the version from the attribute or from the version
 * properties, writes the header, then writes every marked parameter through WriteValue. GetEventId
 * and DecodeEvent first pass CheckHeader. DecodeEvent then reads the event's own fields, passing
 * each property type through DataTypeOf to ReadValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using WELRORA.Communication.Protocol.Attributes;

namespace WELRORA.Communication.Protocol.Codecs
{
    /// <summary>
    /// Binary payloads, little-endian. A command is [id u16][major u8][minor u8] followed by its
    /// [CommandParameter] properties in parameter id order, each as [id u8][data type u8][value].
    /// An event is [id u16][major u8][minor u8] followed by the values of the properties the event
    /// type declares (in declaration order), without ids. Values: Boolean and Byte 1 byte, Int16 and
    /// UInt16 2, Int32 and UInt32 4, String a u16 byte count and UTF-8 bytes.
    /// </summary>
    public class BinaryProtocolCodec : IProtocolCodec
    {
        /// <summary>
        /// Bytes before any parameter or event field: the two-byte id plus one byte each for the
        /// major and minor version. CheckHeader rejects shorter payloads.
        /// </summary>
        private const int HeaderLength = 4;

        /// <summary>
        /// Used for string values in both directions, so a length prefix counts UTF-8 bytes, not
        /// characters: "é" takes 2.
        /// </summary>
        private static readonly Encoding TextEncoding = Encoding.UTF8;

        public byte[] EncodeCommand(ProtocolCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var type = command.GetType();
            uint majorVersion;
            uint minorVersion;
            // CommandVersioningAttribute is declared with Inherited = false, so only an attribute
            // on the command's own class is found. A subclass of a versioned command falls back to
            // the version properties.
            var versioning = type.GetCustomAttribute<CommandVersioningAttribute>();
            if (versioning != null)
            {
                majorVersion = versioning.MajorVersion;
                minorVersion = versioning.MinorVersion;
            }
            else
            {
                majorVersion = ReadVersion(command, nameof(ProtocolCommand.MajorVersion));
                minorVersion = ReadVersion(command, nameof(ProtocolCommand.MinorVersion));
            }

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(command.CommandId);
                // Only the low 8 bits of each version go on the wire, so a version of 300 is
                // written as 44.
                writer.Write((byte)majorVersion);
                writer.Write((byte)minorVersion);

                // Only public instance properties that carry CommandParameterAttribute are sent.
                // Ids 5 and 2 are written as 2 then 5, and equal ids keep reflection order because
                // OrderBy is stable.
                var parameters = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Select(p => new { Property = p, Attribute = p.GetCustomAttribute<CommandParameterAttribute>() })
                    .Where(p => p.Attribute != null)
                    .OrderBy(p => p.Attribute.ParameterId);
                foreach (var parameter in parameters)
                {
                    writer.Write(parameter.Attribute.ParameterId);
                    writer.Write((byte)parameter.Attribute.DataType);
                    // The value is converted to the attribute's wire type, not to the property's
                    // type. An int property marked Byte takes one byte, and a value of 300 makes
                    // Convert throw OverflowException.
                    WriteValue(writer, parameter.Attribute.DataType, parameter.Property.GetValue(command));
                }

                writer.Flush();
                return stream.ToArray();
            }
        }

        public ushort GetEventId(byte[] payload)
        {
            CheckHeader(payload);
            // BitConverter reads in the machine's byte order, which matches the writer's
            // little-endian id on little-endian hosts.
            return BitConverter.ToUInt16(payload, 0);
        }

        public T DecodeEvent<T>(byte[] payload) where T : ProtocolEvent, new()
        {
            CheckHeader(payload);

            var evt = new T();
            using (var reader = new BinaryReader(new MemoryStream(payload)))
            {
                // The id from the payload replaces whatever the event's constructor set.
                evt.EventId = reader.ReadUInt16();
                // The version bytes are skipped without a check, so a payload of any version is
                // decoded with the current type's fields.
                reader.ReadByte(); // major version
                reader.ReadByte(); // minor version

                // A payload that is too short surfaces as InvalidDataException naming the event.
                // Bytes left after the last field are ignored.
                try
                {
                    foreach (var property in EventFields(typeof(T)))
                    {
                        // Events carry no data type bytes, so each property's CLR type picks the
                        // wire type. A property of another type, such as double, throws
                        // NotSupportedException, which is not caught here.
                        property.SetValue(evt, ReadValue(reader, DataTypeOf(property.PropertyType)));
                    }
                }
                catch (EndOfStreamException ex)
                {
                    throw new InvalidDataException(string.Format("The payload of event {0} (0x{1:X4}) is too short: {2} bytes", typeof(T).Name, evt.EventId, payload.Length), ex);
                }
            }

            return evt;
        }

        private static void CheckHeader(byte[] payload)
        {
            if (payload == null || payload.Length < HeaderLength)
            {
                throw new InvalidDataException(string.Format("A protocol message needs at least {0} bytes, got {1}", HeaderLength, payload == null ? 0 : payload.Length));
            }
        }

        /// <summary>
        /// The settable properties an event type declares itself, in declaration order; the id and
        /// the version are in the header.
        /// </summary>
        private static IEnumerable<PropertyInfo> EventFields(Type eventType)
        {
            // DeclaredOnly leaves out properties inherited from a base event type. MetadataToken
            // gives the fixed order the reader relies on. The header properties are excluded by
            // name in case a type redeclares them.
            return eventType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.CanWrite && p.Name != nameof(ProtocolEvent.EventId)
                            && p.Name != nameof(ProtocolEvent.MajorVersion) && p.Name != nameof(ProtocolEvent.MinorVersion))
                .OrderBy(p => p.MetadataToken);
        }

        /// <summary>
        /// Commands declare their version as a property of their own that hides the base one, so
        /// the most derived property of that name is read.
        /// </summary>
        private static uint ReadVersion(ProtocolCommand command, string name)
        {
            // Walks from the runtime type toward the base and returns the first declared match. If
            // a command declares its own MajorVersion returning 3 while the base one returns 0, 3
            // is used.
            for (var type = command.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return Convert.ToUInt32(property.GetValue(command));
                }
            }
            return 0;
        }

        private static CommandParameterDataType DataTypeOf(Type type)
        {
            // Only exact types match: enums and nullable types such as int? are not mapped and
            // throw below.
            if (type == typeof(bool)) return CommandParameterDataType.Boolean;
            if (type == typeof(byte)) return CommandParameterDataType.Byte;
            if (type == typeof(short)) return CommandParameterDataType.Int16;
            if (type == typeof(ushort)) return CommandParameterDataType.UInt16;
            if (type == typeof(int)) return CommandParameterDataType.Int32;
            if (type == typeof(uint)) return CommandParameterDataType.UInt32;
            if (type == typeof(string)) return CommandParameterDataType.String;
            throw new NotSupportedException(string.Format("Properties of type {0} cannot be coded", type));
        }

        private static void WriteValue(BinaryWriter writer, CommandParameterDataType dataType, object value)
        {
            switch (dataType)
            {
                case CommandParameterDataType.Boolean: writer.Write(Convert.ToBoolean(value)); break;
                case CommandParameterDataType.Byte: writer.Write(Convert.ToByte(value)); break;
                case CommandParameterDataType.Int16: writer.Write(Convert.ToInt16(value)); break;
                case CommandParameterDataType.UInt16: writer.Write(Convert.ToUInt16(value)); break;
                case CommandParameterDataType.Int32: writer.Write(Convert.ToInt32(value)); break;
                case CommandParameterDataType.UInt32: writer.Write(Convert.ToUInt32(value)); break;
                case CommandParameterDataType.String:
                    // A null string is sent as an empty one, with length 0.
                    var bytes = TextEncoding.GetBytes((string)value ?? string.Empty);
                    // The byte count is cast to ushort, so a string over 65535 UTF-8 bytes gets a
                    // prefix that wraps.
                    writer.Write((ushort)bytes.Length);
                    writer.Write(bytes);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Data type {0} cannot be coded", dataType));
            }
        }

        private static object ReadValue(BinaryReader reader, CommandParameterDataType dataType)
        {
            switch (dataType)
            {
                case CommandParameterDataType.Boolean: return reader.ReadBoolean();
                case CommandParameterDataType.Byte: return reader.ReadByte();
                case CommandParameterDataType.Int16: return reader.ReadInt16();
                case CommandParameterDataType.UInt16: return reader.ReadUInt16();
                case CommandParameterDataType.Int32: return reader.ReadInt32();
                case CommandParameterDataType.UInt32: return reader.ReadUInt32();
                case CommandParameterDataType.String:
                    var length = reader.ReadUInt16();
                    // At the end of the stream ReadBytes returns fewer bytes instead of throwing.
                    // The length check turns a cut string into EndOfStreamException, which
                    // DecodeEvent wraps.
                    var bytes = reader.ReadBytes(length);
                    if (bytes.Length != length)
                    {
                        throw new EndOfStreamException();
                    }
                    return TextEncoding.GetString(bytes);
                default:
                    throw new NotSupportedException(string.Format("Data type {0} cannot be coded", dataType));
            }
        }
    }
}
