/*
 * Abstract record base for commands, giving them value equality: each derived type must supply a
 * 16-bit id, and versions default to zero.
 */
#nullable enable
namespace WELRORA.Communication.Protocol
{
    public abstract record ProtocolCommand
    {
        public abstract ushort CommandId { get; set; }
        public virtual uint MajorVersion { get; set; }
        public virtual uint MinorVersion { get; set; }
    }
}
