/*
 * Prepends a fixed 36-byte header to each block written through the wrapped store and strips it
 * again on read. Store builds the header with MkHeader (zero checksum and version, the configured
 * serial number and name, and the current time) and hands header plus payload to the decorated
 * store at the same offset. Retrieve reads the block back, has GetHeader check and decode the
 * header, traces the decoded fields and returns only the bytes after the header. GetHeader rejects
 * blocks shorter than the header and blocks whose header bytes all equal the configured blank
 * value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WELRORA.UtilsManaged;

namespace WELRORA.ByteDataStore
{
    /// <summary>
    /// Header structure:
    /// ushort checksum
    /// ushort version
    /// byte[8] serialNumber
    /// byte[16] name
    /// byte[8] lastModifiedDate
    /// 
    /// </summary>
    public class HeaderDecorator : StoreDecorator
    {
        /// <summary>
        /// Sum of the field widths 2 + 2 + 8 + 16 + 8 = 36; MkHeader and GetHeader both assert
        /// their byte counts against it.
        /// </summary>
        private const UInt16 headerSize = 36;
        private const Int32 sizeOfSerialString = 8;
        private const Int32 sizeOfName = 16;
        private readonly String serialNumber;
        private readonly String name;
        /// <summary>
        /// Byte value an unwritten store holds; a header made only of this value is treated as not
        /// initialized.
        /// </summary>
        private readonly byte byteValueWhenNotInitialized;

        public HeaderDecorator(String serialNumber, String name, byte byteValueWhenNotInitialized, IStoreExtended decoratedStore)
            : base(decoratedStore)
        {
            this.serialNumber = serialNumber;
            this.name = name;
            this.byteValueWhenNotInitialized = byteValueWhenNotInitialized;
        }

        public override void Store(Byte[] data, Int32 offset)
        {
            List<Byte> tmpData = new List<Byte>();
            // The header must come first so that Retrieve can drop exactly headerSize bytes from
            // the front.
            tmpData.AddRange(MkHeader(0, 0, serialNumber, name, DateTimeOffset.Now));
            tmpData.AddRange(data);
            decoratedStore.Store(tmpData.ToArray(), offset);
        }

        public override Byte[] Retrieve(Int32 offset)
        {
            Byte[] data = decoratedStore.Retrieve(offset);
            UInt16 checksum;
            UInt16 version;
            String serialNumber;
            String name;
            DateTimeOffset lastModifiedDate;
            GetHeader(data, out checksum, out version, out serialNumber, out name, out lastModifiedDate);
			System.Diagnostics.Trace.WriteLine($"serialNumber = '{serialNumber}'; name = '{name}'; lastModifiedDate = {lastModifiedDate.ToString("o")}");
			// GetHeader has already thrown for blocks under 36 bytes, so this length is never
			// negative; a 36-byte block gives an empty array.
			Byte[] result = new Byte[data.Length - headerSize];
            Buffer.BlockCopy(data, headerSize, result, 0, result.Length);
            return result;
        }

        public static List<Byte> MkHeader(UInt16 checksum, UInt16 version, String serialNumber, String name,
            DateTimeOffset lastModifiedDate)
        {
            List<Byte> bytes = new List<Byte>();
            // Checksum and version are written high byte first.
            bytes.Add((Byte)(checksum >> 8));
            bytes.Add((Byte)checksum);
            bytes.Add((Byte)(version >> 8));
            bytes.Add((Byte)version);

            // Fixed widths keep the serial number at offset 4, the name at 12 and the date at 28.
            bytes.AddRange(MyBitConverter.GetBytes(serialNumber, sizeOfSerialString));
            bytes.AddRange(MyBitConverter.GetBytes(name, sizeOfName));
            bytes.AddRange(BitConverter.GetBytes(lastModifiedDate.Ticks));

            // Fails if the string converters return other widths than requested.
            Trace.Assert(headerSize == bytes.Count);

            return bytes;
        }

        /// <summary>
        /// Returns true at the first of the 36 header bytes that differs from the blank value;
        /// payload bytes are not scanned, so a blank header alone makes the block count as
        /// uninitialized.
        /// </summary>
        private Boolean IsInitialized(Byte[] bytes)
        {
            for (Int32 i = 0; i < headerSize; i++)
            {
                if (bytes[i] != byteValueWhenNotInitialized)
                {
                    return true;
                }
            }
            return false;
        }

        public void GetHeader(Byte[] bytes, out UInt16 checksum, out UInt16 version, out String serialNumber, out String name,
            out DateTimeOffset lastModifiedDate)
        {
            // Must run before IsInitialized, which indexes all 36 header bytes.
            if (bytes.Length < headerSize)
            {
                throw new HeaderTooSmallException(String.Format("bytes.length (= {0}) < headerSize (= {1})", bytes.Length, headerSize));
            }
            if (!IsInitialized(bytes))
            {
                throw new NotInitializedException("The eeprom is blank");
            }

            Int32 ndx = 0;
            checksum = BitConverter.ToUInt16(bytes, ndx);
            ndx += 2;
            version = BitConverter.ToUInt16(bytes, ndx);
            ndx += 2;
            // Surrounding whitespace is trimmed from the decoded text fields.
            serialNumber = Utils.bytes2string(bytes, ndx, sizeOfSerialString).Trim();
            ndx += sizeOfSerialString;
            name = Utils.bytes2string(bytes, ndx, sizeOfName).Trim();
            ndx += sizeOfName;
            lastModifiedDate = DateTime.FromBinary(BitConverter.ToInt64(bytes, ndx));
            ndx += 8;
            System.Diagnostics.Trace.Assert(headerSize == ndx);
        }
    }
}
