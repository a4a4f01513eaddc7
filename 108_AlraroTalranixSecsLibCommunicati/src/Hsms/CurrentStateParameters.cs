using Alraro.Talranix.SecsLib.Communication;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
	class CurrentStateParameters
	{
		/// <summary>
		/// Static, so every instance draws from one shared counter.
		/// </summary>
		private static uint transactionIdControlMessage;
		/// <summary>
		/// The process to request a TCP connection. This process has an xml timeout definition LinkTest
		/// </summary>
		public bool ConnectRequest
		{ get; set; }

		/// <summary>
		/// Network connection is available or not. This flag does not guarantee the availability of the network connection.
		/// It just says that an processIF to CommunicationProvider stack exist or not. In case of HSMS this flag is set to 
		/// 'false' during reconnect.
		/// </summary>
		public bool Connected
		{ get; set; }

		public bool MessageReceived
		{ get; set; }
		public HsmsMessage CurrentRequestMessage
		{ get; set; }
		public bool NetworkInterCharacterTimereExceeded
		{ get; set; }
		public bool TerminateConnection
		{ get; set; }
		public bool LinkTestReq
		{ get; set; }
		public bool SendRequest
		{ get; set; }
		public bool ListenerStarted
		{ get; set; }

		/// <summary>
		/// Returns the current value and then increments it; after uint.MaxValue it wraps to 0.
		/// </summary>
		public uint TransactionIdControlMessage()
		{
			return transactionIdControlMessage++;
		}

	}
}
