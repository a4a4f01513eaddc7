/*
 * Abstract record base for events, shaped like the command base: each derived type must supply a
 * 16-bit id, and versions default to zero.
 */
#nullable enable
namespace WELRORA.Communication.Protocol
{
    public abstract record ProtocolEvent
    {
        public abstract ushort EventId { get; set; }
        public virtual uint MajorVersion { get; set; }
        public virtual uint MinorVersion { get; set; }
    }
}
