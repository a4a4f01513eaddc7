using System;

namespace WELRORA.NuGet.LoadportProtocol
{
    /// <summary>
    /// The header in front of every message: the message id (counted up by the sender, from 1) and
    /// the length of the JSON payload that follows, both 32-bit little-endian. A message with
    /// payload length 0 is a watchdog message.
    /// </summary>
    public class Header
    {
        public const int Size = 8;

        public uint MessageId { get; set; }

        public uint PayloadLength { get; set; }

        public byte[] GetBytes()
        {
            var bytes = new byte[Size];
            Array.Copy(BitConverter.GetBytes(MessageId), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(PayloadLength), 0, bytes, 4, 4);
            return bytes;
        }

        /// <summary>
        /// Reads the header at offset and moves offset past it, to the payload.
        /// </summary>
        public static Header ToHeader(byte[] bytes, ref int offset)
        {
            if (bytes == null || offset < 0 || offset + Size > bytes.Length)
            {
                throw new ArgumentException(string.Format("No complete message header at index {0} of {1} bytes", offset, bytes == null ? 0 : bytes.Length));
            }

            var header = new Header
            {
                MessageId = BitConverter.ToUInt32(bytes, offset),
                PayloadLength = BitConverter.ToUInt32(bytes, offset + 4),
            };
            offset += Size;
            return header;
        }
    }
}
