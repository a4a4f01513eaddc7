namespace WELRORA.Communication.Protocol
{
    /// <summary>
    /// Turns commands into message payloads and message payloads into events.
    /// </summary>
    public interface IProtocolCodec
    {
        byte[] EncodeCommand(ProtocolCommand command);

        /// <summary>
        /// The id of the event a payload holds, read before the payload is decoded.
        /// </summary>
        ushort GetEventId(byte[] payload);

        T DecodeEvent<T>(byte[] payload) where T : ProtocolEvent, new();
    }
}
