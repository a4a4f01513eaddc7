using System;
using System.Collections.Generic;
using System.Text;
using Alraro.Talranix.SecsLib.Data.Messages;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
	/// <summary>
	/// This type is the atomic type for all hsms messages send to or received from the host
	/// </summary>
	abstract internal class HsmsMessage
	{
		/// <summary>
		/// Big-endian byte count of header plus data, excluding these 4 bytes.
		/// </summary>
		protected List<byte> messageLength; // 4 byte byte message length in byte format
		protected List<byte> messageHeader; // 10 byte message header in byte format
		protected List<byte> message; // item object in byte format
		
		/// <summary>
		/// Constructor
		/// </summary>
		public HsmsMessage()
		{
			messageLength = new List<byte>();
			messageHeader = new List<byte>();
			message = new List<byte>();
		}

		// methods
		/// <summary>
		/// Content of this object to transfer this object via network
		/// </summary>
		/// <returns>byte array stream outgoing</returns>
		public byte[] ToArray()
		{
			List<byte> Result = new List<byte>();
			Result.AddRange(messageLength);
			Result.AddRange(messageHeader);
			if (message.Count > 0)
			{
				Result.AddRange(message);
			} // if
			return Result.ToArray();
		}

		/// <summary>
		/// Returns message data portion as byte stream
		/// </summary>
		/// <returns></returns>
		public byte[] ItemDataToArray()
		{
			if (message.Count > 0)
			{
				return message.ToArray();
			}
			else
			{
				// Returns null, not an empty array, when there is no data.
				return null;
			} // if
		}

		// Properties

		/// <summary>
		/// Session id (ID of a remote entity)
		/// </summary>
		public uint SessionID
		{
			get
			{
				return (uint)(messageHeader[1] +
					((uint)(messageHeader[0]) << 8));
			}
		}

		/// <summary>
		/// Returns byte 2 of the message header
		/// </summary>
		public byte ByteTwo
		{
			get
			{
				return (byte)messageHeader[2];
			}
		}

		/// <summary>
		/// Returns byte 3 of the message header (function value for Secs messages)
		/// </summary>
		public byte Function
		{
			get
			{
				return (byte)messageHeader[3];
			}
		}

		/// <summary>
		/// Returns byte 4 of the message header
		/// </summary>
		public byte PType
		{
			get
			{
				return (byte)messageHeader[4];
			}
		}

		public byte SType
		{
			get
			{
				return (byte)messageHeader[5];
			}
		}

		/// <summary>
		/// Message length
		/// </summary>
		public uint MessageLength
		{
			get
			{
				return (uint)(messageLength[3] +
					((uint)messageLength[2] << 8) +
					((uint)messageLength[1] << 16) +
					((uint)messageLength[0] << 24));
			}
			protected set
			{
				// use LSB first below
				int j = 4;
				// BitConverter yields bytes in machine order; writing them from index 3 down gives
				// big-endian on a little-endian machine, e.g. 266 becomes 00 00 01 0A.
				foreach (byte mybyte in BitConverter.GetBytes((UInt32)value))
				{
					messageLength[--j] = mybyte;
				} // for
			}
		}

		/// <summary>
		/// messageHeader
		/// </summary>
		public byte[] MessageHeader
		{
			get
			{
				return messageHeader.ToArray();
			}
		}

		/// <summary>
		/// System bytes is the number to identify a message iple transaction 
		/// </summary>
		public uint SystemBytes
		{
			get
			{
				return (uint)(messageHeader[9] +
					((uint)messageHeader[8] << 8) +
					((uint)messageHeader[7] << 16) +
					((uint)messageHeader[6] << 24));
			}
			protected set
			{
				int j = 4;
				foreach (byte mybyte in BitConverter.GetBytes((UInt32)value))
				{
					// Same reversal as MessageLength, placing the value big-endian in header bytes
					// 6 to 9.
					messageHeader[6 + --j] = mybyte;
				} // if
			}
		}

		// method
		public int CountMessageLength
		{
			get
			{
				return messageLength.Count;
			} // get
		}

		public int CountMessageHeader
		{
			get
			{
				return messageHeader.Count;
			} // get
		}

		public int CountMessage
		{
			get
			{
				// null for control messages
				if (message == null)
				{
					return 0;
				}
				else
				{
					return message.Count;
				} // if
			} // get
		}

		/// <summary>
		/// Message is primary = non-reply message
		/// </summary>
		public bool IsPrimary
		{
			get
			{
				// Odd function numbers count as primary, even ones as replies.
				return (messageHeader[3] % 2) == 1;
			} // get
		}

		/// <summary>
		/// Message as secundary = reply
		/// </summary>
		public bool IsSecondary
		{
			get
			{
				return !IsPrimary; // = complement
			} // get
		}

		/// <summary>
		/// Message has W-Byte to indicate  a reply is wanted
		/// </summary>
		public bool WBit
		{
			get
			{
				if ((messageHeader[2] & 0x80) != 0)
				{
					return true;
				} // if
				else
				{
					return false;
				} // else
			}
		}

		/// <summary>
		/// Returns St value of the transaction message
		/// </summary>
		public byte Stream
		{
			get
			{
				// Masks off the W-bit so only the 7-bit stream remains.
				return (byte)(messageHeader[2] & 0x7f);
			} //get
		}

		/// <summary>
		/// Display content of the complete Hsms message
		/// </summary>
		/// <returns>content of object as string </returns>
		public string ToBinString()
		{
			StringBuilder sb = new StringBuilder();

			string harray = "Header : ";
			string marray = "Message: ";
			string cc;
			string item = "";
			int col = 0;

			foreach (byte mybyte in this.ToArray())
			{
				cc = Convert.ToString(mybyte, 16);  // in hexa

				item += (cc.Length < 2 ? ("0" + cc) : cc);
				item += " ";
				col++;

				// After the 14th byte (4 length plus 10 header) the collected text moves to the
				// header line.
				if (col == 14)
				{
					harray += item;
					item = "";
				}

				// Caps the dump at roughly 1000 bytes to keep the string bounded.
				if (col > 1000)
				{
					item += ".....";
					break;
				} // if
			} // foreach

			// Leftover text means bytes beyond the header exist; messages shorter than 14 bytes
			// would also land here.
			if (item.Length > 0)
			{
				marray += item;
				sb.Append(harray + "\r\n" + marray);
			}
			else
			{
				marray += "header only";
				sb.Append(harray + "\r\n" + marray);
			} // if

			return sb.ToString();

		} // ToBinString

	}
}
