/*
 * Builds and parses the length-prefixed frames that the service bases use when the protocol header
 * is on, and holds the state both the synchronous and asynchronous service bases share. A frame is
 * one byte giving the width of the size field, the payload size with trailing zero bytes dropped,
 * a one-byte additive checksum, then the payload. MakeMessage writes a frame, and
 * GetSingleMessagePayload reads the first frame back and returns the bytes after it. The remaining
 * fields hold retry settings, the request objects passed to handlers, and the connect and listen
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using WELRORA.NuGet.Communication.Models;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.NuGet.Communication
{
    public abstract class CommunicationBase
    {
        protected byte[] MakeMessage(byte[] payload)
        {
            byte checksum = CalculateChecksum(payload);
            var payloadSize = BitConverter.GetBytes(payload.Length);
            // On a little-endian machine a 300-byte payload gives 2C 01 00 00, trimmed to 2C 01,
            // so the frame begins 02 2C 01 and then the checksum; an empty payload becomes 01 00
            // 00.
            payloadSize = TrimZeroBytes(payloadSize);
            byte payloadSizeLength = (byte)payloadSize.Length;
            var message = new List<byte>
            {
                payloadSizeLength
            };
            message.AddRange(payloadSize);
            message.Add(checksum);
            message.AddRange(payload);
            return message.ToArray();
        }

        /// <summary>
        /// Drops trailing zero bytes but keeps at least one, so a size of zero still takes one
        /// byte; returns the input array itself when nothing is trimmed.
        /// </summary>
        private byte[] TrimZeroBytes(byte[] bytes)
        {
            int trimmedLength = bytes.Length;
            while (trimmedLength > 1 && bytes[trimmedLength - 1] == 0)
            {
                trimmedLength--;
            }
            if (trimmedLength == bytes.Length)
            {
                return bytes;
            }

            var trimmedBytes = new byte[trimmedLength];
            Array.Copy(bytes, 0, trimmedBytes, 0, trimmedBytes.Length);

            return trimmedBytes;
        }
        
        /// <summary>
        /// Adds all bytes and keeps the low eight bits, e.g. FF and 02 sum to 257, giving 01; an
        /// empty array yields 0.
        /// </summary>
        internal static byte CalculateChecksum(byte[] bytes)
        {
            return (byte)(bytes.Sum((b) => b) % 256);
        }

        private byte[] _cachedData = Array.Empty<byte>();
        
        /// <summary>
        /// Replaces _cachedData with a copy of data from startIndex to the end; throws instead when
        /// isCachePrepended is true.
        /// </summary>
        private void CachePartialMessage(byte[] data, int startIndex, bool isCachePrepended)
        {
            if (isCachePrepended)
            {
                throw new Exception($"{nameof(CommunicationBase)}.{nameof(CachePartialMessage)}: " +
                                    $"Trying to cache an incomplete message while a cached message is already prepended. This might indicate data integrity issues. Message data: '{BitConverter.ToString(data)}'");
            }

            int size = data.Length - startIndex;
            _cachedData = new byte[size];
            Array.Copy(data, startIndex, _cachedData, 0, size);
        }

        /// <summary>
        /// Returns a copy of the bytes after index; an index at or past the end gives an empty
        /// array.
        /// </summary>
        private byte[] GetLeftOverBytes(byte[] data, int index)
        {
            if (index > data.Length)
            {
                return Array.Empty<byte>();
            }

            var size = data.Length - index;
            if (size == 0)
            {
                return Array.Empty<byte>();
            }

            var leftoverBytes = new byte[size];
            Array.Copy(data, index, leftoverBytes, 0, size);

            return leftoverBytes;
        }

        /// <summary>
        /// Returns the first frame's payload and the bytes after it; an incomplete frame gives an
        /// empty payload with data unchanged, for the caller to keep. Expects at least one byte;
        /// throws on a size width outside 1 to 4, a negative size or a checksum mismatch.
        /// </summary>
        protected (byte[] payload, byte[] leftoverBytes) GetSingleMessagePayload(byte[] data)
        {
            int index = 0;
            byte payloadSizeBytes = data[index++];
            if (payloadSizeBytes == 0 || payloadSizeBytes > 4)
            {
                throw new Exception($"{nameof(CommunicationBase)}.{nameof(GetSingleMessagePayload)}: The payload size length {payloadSizeBytes} == 0 or " +
                                    "is larger than 32 bits, this unexpected and indicates data integrity issues. Message data: '" +
                                    $"{BitConverter.ToString(data)}'");
            }

            if (index + payloadSizeBytes > data.Length)
            {
                return (Array.Empty<byte>(), data);
            }

            // The size bytes fill the low positions of a four-byte buffer, undoing the trim in
            // MakeMessage: 2C 01 becomes 2C 01 00 00, read as 300 on a little-endian machine.
            var payloadSizeArr = new byte[4];
            for (var i = 0; i < payloadSizeBytes; i++)
            {
                payloadSizeArr[i] = data[index++];
            }
            var payloadSize = BitConverter.ToInt32(payloadSizeArr, 0);
            // Only a full four-byte size with its top bit set can read as negative.
            if (payloadSize < 0)
            {
                throw new Exception($"{nameof(CommunicationBase)}.{nameof(GetSingleMessagePayload)}: The payload size {payloadSize} is negative, " +
                                    "this unexpected and indicates data integrity issues. Message data: '" +
                                    $"{BitConverter.ToString(data)}'");
            }

            // The size field is complete but the checksum byte has not arrived yet.
            if (index >= data.Length)
            {
                return (Array.Empty<byte>(), data);
            }

            var checkSum = data[index++];
            // The payload is only partly received, so the whole frame waits for more data.
            if (payloadSize > data.Length - index)
            {
                return (Array.Empty<byte>(), data);
            }

            var payload = new byte[payloadSize];
            Array.Copy(data, index, payload, 0, payloadSize);
            index += payloadSize;

            var calculatedChecksum = CalculateChecksum(payload);
            if (calculatedChecksum != checkSum)
            {
                throw new Exception($"{GetType()}.{nameof(GetSingleMessagePayload)}: Verification of checksum failed for message '{BitConverter.ToString(data)}'");
            }

            var leftoverBytes = GetLeftOverBytes(data, index);

            return (payload, leftoverBytes);
        }
        
        /// <summary>
        /// Pause before retrying a connect, applied only when the failure's type is listed in
        /// ConnectionErrorTypes.
        /// </summary>
        protected readonly TimeSpan ConnectionRetryPeriod = TimeSpan.FromSeconds(0.5);

        protected const int MaxLoggingForConnectionTry = 3;

        /// <summary>
        /// Counts connect failures reported since the last successful connect; reporting stops once
        /// it reaches MaxLoggingForConnectionTry.
        /// </summary>
        protected int NumberConnectionTryLogged;

        /// <summary>
        /// Matched by exact type in the connect loops, so a subclass of a listed type gets no retry
        /// pause.
        /// </summary>
        protected List<Type> ConnectionErrorTypes = new List<Type>();

        /// <summary>
        /// When true, outgoing bytes are wrapped by MakeMessage and incoming bytes are split into
        /// frames; when false, bytes pass through unchanged.
        /// </summary>
        protected bool UseProtocolHeader;

        /// <summary>
        /// Each request object is a single instance updated in place and passed to handlers, so a
        /// handler that keeps it sees later changes.
        /// </summary>
        public ConnectionStateRequest ConnectionStateRequest { get; set; } = new ConnectionStateRequest();
        
        public InitialDataExchangeRequest InitialDataExchangeRequest { get; set; } = new InitialDataExchangeRequest();

        public OnlineStateRequest OnlineStateRequest { get; set; } = new OnlineStateRequest();
        
        public ReceiverRequest ReceiverRequest { get; set; } = new ReceiverRequest();

        protected IMainLoggerInterceptor Logger;

        protected IMainExceptionHandlerInterceptor ExceptionHandler;

        protected CancellationToken CancellationToken;

        protected Task CreateConnectionTask;

        protected Task ListenLoopTask;
    }
}
