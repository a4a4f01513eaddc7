using System;
using System.Linq;
using System.Text;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Block Message
	/// </summary>
	class Block
	{
		private CheckSum checkSum;
		private BlockHeader blockHeader;
		private Data data;
		private byte	lengthByte;

		/// <summary>
		/// Constructor
		/// </summary>
		public Block ()
		{
			checkSum = new CheckSum ();
			blockHeader = new BlockHeader ();
			data = new Data ();
		}

		/// <summary>
		/// Blockheader
		/// </summary>
		public BlockHeader BlockHeader
		{
			get
			{
				return blockHeader; 
			}
		}

		/// <summary>
		/// Data
		/// </summary>
		public Data Data
		{
			get
			{
				return data; 
			}
		}

		/// <summary>
		/// Checksum
		/// </summary>
		public CheckSum CheckSum
		{
			get
			{
				return checkSum; 
			}
		}

		/// <summary>
		/// Length Byte
		/// </summary>
		public byte LengthByte
		{
			set
			{
				lengthByte = value; 
			}
			get
			{
				return lengthByte; 
			}
		}

		/// <summary>
		/// Compares two blocks
		/// </summary>
		/// <param name="compareBlock">Block to compare</param>
		/// <returns>true or false</returns>
		public bool Compare (Block compareBlock)
		{
			// Only this block's data length is walked; extra bytes in compareBlock are not
			// checked, and indexes past its end read as 0.
			int index = 0;

			if (BlockHeader.Compare (compareBlock.BlockHeader) == false)
			{
				return false;
			}

			while (index < this.Data.Count)
			{
				if (this.Data.Get (index) != compareBlock.Data.Get (index))
				{
					return false;
				}

				index++;
			}

			return true;
		}

    /// <summary>
    /// Returns true if the first block of an event is found
    /// </summary>
    public bool IsFirstBlock
    {
      get
      {
        // Block numbers start at 1, so block 1 opens a multi-block message.
        return ((this.blockHeader.BlockNr == 1) ? true : false);
      }
    }

    /// <summary>
    /// Returns true if the last block of an event is found
    /// </summary>
    public bool IsLastBlock
    {
      get
      {
        // The E-bit marks the final block of a message.
        return ((this.blockHeader.EBit == true) ? true : false);
      }
    }


    /// <summary>
    /// Returns true if the run buffer contains an identical block
    /// </summary>
    public bool IsBlockDuplicate (BlockMessage blockMessage)
    {
      // A received block counts as a duplicate when its header key fields and data match a block
      // already held for the message in progress.
      int index;

      //No block in run buffer
      if (blockMessage == null)
      {
        return false;
      }

      //Compare all blocks in run buffer
      for (index = 0; index < blockMessage.Count; index++)
      {
        if (this.Compare (blockMessage.GetBlock (index)) == true)
        {
          return true;
        }
      }

      return false;
    }

		/// <summary>
		/// Returns true if the received block is a primary
		/// </summary>
		public bool IsPrimary
		{
			get
			{
				// Odd function numbers are primary messages and even ones are replies, so S1F1 is
				// primary and S1F2 is secondary.
				if ((this.blockHeader.Function % 2) == 1)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Returns true if the received block is a secondary
		/// </summary>
		public bool IsSecondary
		{
			get
			{
				if ((this.blockHeader.Function % 2) == 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

    /// <summary>
    /// Builds a three-line hex dump for logging, with each byte padded to two hex digits.
    /// </summary>
    public String ToBinString()
    {
      string strHeader = "Header : ";
      string strMessage = "Message: ";
      string strCheckSum = "chkSum : ";

      string hex;
      string buildString = "";

      int i = 0;
      foreach (byte b in this.blockHeader.GetBytes())
      {
        hex = Convert.ToString(b, 16);
        buildString += (hex.Length < 2) ? "0" + hex : hex;
        buildString += " ";
        i++;
      }
      strHeader += buildString;

      hex = "";
      buildString = "";
      i = 0;

      foreach (byte b in this.data.ToArray())
      {
        hex = Convert.ToString(b, 16);
        buildString += (hex.Length < 2) ? "0" + hex : hex;
        buildString += " ";
        i++;
        // Stops after 1001 data bytes and appends "....." so long blocks keep the log readable.
        if (i > 1000)
        {
          buildString += ".....";
          break;
        }

      }
      if (buildString.Length > 0)
      {
        strMessage += buildString;
      } else
      {
        // An empty data section means the block carried only a header.
        strMessage += "header only";
      }


      hex = "";
      buildString = "";
      foreach (byte b in this.CheckSum.ToArray())
      {
        hex = Convert.ToString(b, 16);
        buildString += (hex.Length < 2) ? "0" + hex : hex;
        buildString += " ";
        i++;
      }
      strCheckSum += buildString;

      return strHeader + "\r\n" + strMessage + "\r\n" + strCheckSum;
    }


  }
}
