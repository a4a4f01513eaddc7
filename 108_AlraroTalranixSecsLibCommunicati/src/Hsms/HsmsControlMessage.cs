using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Data.Messages;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
	/// <summary>
	/// Object of this type are receinvg messages from Host CommunicationProvider related to HSMS-Control processIF
	/// </summary>
	internal abstract class HsmsControlMessage : HsmsMessage
	{
		public HsmsControlMessage()
			: base()
		{
			// Sizes the lists before MessageLength is set, because the setter writes by index and
			// would fail on an empty list.
			messageLength.AddRange(new byte[4]);
			messageHeader.AddRange(new byte[10]);
			// A control message carries only the 10-byte header, so the length prefix is 10.
			MessageLength = 10;		 
		}
	}
}
