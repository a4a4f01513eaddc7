using System;

namespace WELRORA.Communication.Protocol.Attributes
{
    /// <summary>
    /// How a parameter value is put on the wire.
    /// </summary>
    public enum CommandParameterDataType : byte
    {
        Boolean = 1,
        Byte = 2,
        Int16 = 3,
        UInt16 = 4,
        Int32 = 5,
        UInt32 = 6,
        String = 7,
    }

    /// <summary>
    /// Marks a command property that is sent as a parameter, with its parameter id and wire type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CommandParameterAttribute : Attribute
    {
        public CommandParameterAttribute(byte parameterId, CommandParameterDataType dataType)
        {
            ParameterId = parameterId;
            DataType = dataType;
        }

        public byte ParameterId { get; }

        public CommandParameterDataType DataType { get; }
    }
}
