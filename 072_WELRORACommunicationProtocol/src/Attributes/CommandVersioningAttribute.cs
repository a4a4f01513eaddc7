using System;

namespace WELRORA.Communication.Protocol.Attributes
{
    /// <summary>
    /// The protocol version a command is sent with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CommandVersioningAttribute : Attribute
    {
        public uint MajorVersion { get; set; }

        public uint MinorVersion { get; set; }
    }
}
