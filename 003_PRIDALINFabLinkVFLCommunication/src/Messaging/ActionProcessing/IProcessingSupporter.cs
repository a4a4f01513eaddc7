/*
 * Shares what message processing needs: the serialization provider, the transport, pending
 * requests keyed by data id, and message handlers keyed by received message type.
 */
using System;
using System.Collections.Concurrent;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing
{
	interface IProcessingSupporter
	{
		#region properties

		IXmlSerializationProvider SerializationProvider { get; }
		ITransportLayer TransportLayer { get; }
		ConcurrentDictionary<UInt32, MessageHandler> PendingRequest { get; }
		ConcurrentDictionary<Type, MessageHandler> ReceivingTypes { get; }

		#endregion //properties

		#region methods

		void RemovePendingRequest(UInt32 dataId);

		#endregion //methods
	}
}
