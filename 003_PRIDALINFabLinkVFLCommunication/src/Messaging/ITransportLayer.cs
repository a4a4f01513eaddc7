/*
 * Moves messages as strings and reports incoming messages and closure.
 */
using System;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
	interface ITransportLayer
	{
		event EventHandler<MessageReceivedEventArgs> MessageReceived;
		event EventHandler ConnectionClosed;
		void SendMessage(String message);
	}
}
