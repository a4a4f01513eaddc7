using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
	/// <summary>
	/// This is a non singleton object for creating and holding a HSMS content
	/// to be send or received from/to a Host.
	/// Messages and processIF type is held in an SecsMessage member attached to this object.
	/// </summary>
	internal class HsmsDataMessage : HsmsMessage
	{
		public HsmsDataMessage(Transaction transaction, int deviceID)
			: base()
		{
			// default values 
			messageLength.AddRange(new byte[4]); 
			messageHeader.AddRange(new byte[10]);
			Message contentMessage;
			// different method depending on direction of the message
			if(transaction.IsOpen)
			{
				// An open transaction sends its primary; otherwise the reply (secondary) is being
				// built.
				contentMessage = transaction.Primary;
			}
			else
			{
				contentMessage = transaction.Secondary;
			} // if

			// session id
			messageHeader[0] = (byte)((deviceID >> 8) & 0xff);
			// Session id is big-endian: device 0x0102 gives header bytes 0x01, 0x02.
			messageHeader[1] = (byte)(deviceID & 0xff);

			messageHeader[3] = (byte)(contentMessage.Function);
			messageHeader[2] = (byte)(contentMessage.Stream);
			if (contentMessage.IsPrimary)
			{
				// Adding 128 sets the top bit only when Stream is below 128; a higher stream would
				// wrap.
				messageHeader[2] += (byte)128; // MSSB is W-Bit
			} // if

			messageHeader[4] = (byte) 0;
			messageHeader[5] = (byte) 0;
			// Must follow the header sizing above, since the setter writes bytes 6 to 9 by index.
			SystemBytes = transaction.TransactionId.TransactionId;

			if (contentMessage.Item != null)
			{
				if (contentMessage.Item.Length == 0)
				{
					// just message header withnout item
					MessageLength = 10;
				} // if

				// An empty item still takes this path and overrides the length set just above with
				// 10 plus its binary size.
				byte[] contentBinaryContent = contentMessage.Item.ToBinary();
				MessageLength = (uint) (10 + contentBinaryContent.Length);
				message.AddRange(contentBinaryContent);
			}
			else
			{
				MessageLength = 10;
			} // if
		}

	}
}
