using System;
using System.Linq;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Holds the block header
	/// </summary>
	class BlockHeader
	{
		private byte[] blockHeader;
		private int	count;

		/// <summary>
		/// Constructor
		/// </summary>
		public BlockHeader ()
		{
			// A header is always 10 bytes; Count tracks how many of them have been received so
			// far.
			blockHeader = new byte[10];
			count		= 0;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="content">array of data bytes</param>
		public BlockHeader (byte[] content)
		{
			int	dataIndex;

			blockHeader = new byte[10];
			count		= 0;         
			
			for (dataIndex = 0; dataIndex < 10; dataIndex++)
			{
				// content must hold at least 10 bytes, or indexing throws.
				blockHeader[dataIndex] = content[dataIndex];
				count = 10; 
			}
		}

		/// <summary>
		/// Adds data bytes
		/// </summary>
		/// <param name="blockHeaderData">data to add</param>
		public void Add (byte blockHeaderData)
		{
			// Bytes beyond the tenth are dropped without notice.
			if (count < 10)
			{
				blockHeader[count++] = blockHeaderData;
			}
		}

		/// <summary>
		/// Number of bytes
		/// </summary>
		public int Count
		{
			get
			{
				return count;
			}
		}

		/// <summary>
		/// Returns data at index
		/// </summary>
		/// <param name="indexBlockHeader">index</param>
		/// <returns>data</returns>
		public byte Get (int indexBlockHeader)
		{
			if (indexBlockHeader < count)
			{
				return blockHeader[indexBlockHeader];
			}

			// Unreceived positions read as 0, so the bit and field getters return 0 on a partial
			// header.
			return 0;
		}

		/// <summary>
		/// R-Bit
		/// </summary>
		public bool RBit
		{
			get
			{
				// Top bit of byte 0 is the R-bit; its lower 7 bits are the high part of the device
				// ID.
				return ((Get(0) & 0x80) != 0);
			}
		}

		/// <summary>
		/// W-Bit
		/// </summary>
		public bool WBit
		{
			get
			{
				return ((Get(2) & 0x80) != 0);
			}
		}

		/// <summary>
		/// E-Bit
		/// </summary>
		public bool EBit
		{
			get
			{
				return ((Get(4) & 0x80) != 0);
			}
		}

		/// <summary>
		/// Device ID
		/// </summary>
		public UInt32 DeviceID
		{
			get
			{
				// 15-bit ID: bytes 00 0A give 10, and bytes 80 0A also give 10 because the R-bit
				// is masked off.
				UInt32 value;
				value  =  (UInt32) Get(1);
				value += ((UInt32) Get(0) & 0x7f) <<  8;
				return value;
			}
		}

		/// <summary>
		/// Block Number
		/// </summary>
		public UInt32 BlockNr
		{
			get
			{
				// 15-bit block number from bytes 4 and 5 with the E-bit masked, so bytes 80 01
				// give 1.
				UInt32 value;
				value  =  (UInt32) Get(5);
				value += ((UInt32) Get(4) & 0x7f) <<  8;
				return value;
			}
		}

		/// <summary>
		/// Stream number
		/// </summary>
		public byte Stream
		{
			get
			{
				return (byte) (Get(2) & 0x7f);
			}
		}

		/// <summary>
		/// Function number
		/// </summary>
		public byte Function
		{
			get
			{
				return Get(3);
			}
		}

		/// <summary>
		/// System Bytes
		/// </summary>
		public UInt32 SystemBytes
		{
			get
			{
				// Big-endian bytes 6 to 9: 00 00 01 02 give 258.
				UInt32 tmp;
        UInt32 value;

				value = (UInt32) Get(9);
				 tmp  = ((UInt32) Get(8)) << 8;
        value += tmp;
				 tmp  = ((UInt32) Get(7)) << 16;
        value += tmp;
        tmp = ((UInt32)Get(6)) << 24;
        value += tmp;

				return value;
			}
		}

		/// <summary>
		/// Transaction ID
		/// </summary>
		public UInt32 TransactionId
		{
			get
			{
				// The low two system bytes (8 and 9) form this value; SourceId uses bytes 6 and 7.
				UInt32 tmp;
				UInt32 value;

				value = (UInt32) Get(9);
				tmp  = ((UInt32) Get(8)) << 8;
				value += tmp;

				return value;
			}
		}

		/// <summary>
		/// Source ID
		/// </summary>
		public UInt32 SourceId
		{
			get
			{
				UInt32 tmp;
				UInt32 value;

				value = 			(UInt32) 	Get(7);
				tmp  = 	((UInt32) 	Get(6)) << 8;
				value +=	tmp;

				return value;
			}
		}

		/// <summary>
		/// Compares two block headers
		/// </summary>
		/// <param name="blockHeader">block header to compare</param>
		/// <returns>true or false</returns>
		public bool Compare (BlockHeader blockHeader)
		{
			// Stream, function and the R/W/E bits are not compared; the system bytes, device ID
			// and block number identify the block.
			if (this.Count != blockHeader.Count)
			{
				return false;
			}

			if (this.SystemBytes != blockHeader.SystemBytes)
			{
				return false;
			}

			if (this.DeviceID != blockHeader.DeviceID)
			{
				return false;
			}

			if (this.BlockNr != blockHeader.BlockNr)
			{
				return false;
			}

			return true;
    }


    public byte[] GetBytes()
    {
      // Returns the internal array itself, so callers that change it change the header.
      return blockHeader;
    }

    /// <summary>
    /// Unsigned sum of all 10 header bytes; the block checksum also adds the data bytes.
    /// </summary>
    public uint CheckSum()
    {
      int    i = 0;
      uint sum   = 0;
      while (i < 10)
      {
        sum += blockHeader[i++];        
      }
      return sum;
    }
	}
}
