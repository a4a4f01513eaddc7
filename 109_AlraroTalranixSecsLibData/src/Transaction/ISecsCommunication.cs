/*
 * Defines a SECS connection that sends transactions and can enable or disable the link. It raises
 * events for received messages, reply timeouts, errors, completed sends, connects and disconnects.
 */
using System;

namespace Alraro.Talranix.SecsLib.Data.Transaction
{
    public interface ISecsCommunication:IDisposable
    {
        bool RemoteIsHost { get; set; }
        
        event EventHandler<MessageEventArgs> MessageReceivedEvent;
        event EventHandler<MessageEventArgs> MessageReplyTimeoutEvent;
        event EventHandler<MessageEventArgs> MessageErrorEvent;
        event EventHandler DisconnectEvent;
        event EventHandler ConnectEvent;
        void SendMessage(Transaction transaction);
        event EventHandler<MessageEventArgs> SendMessageCompleteEvent;
        TransactionItem CreateTransactionItem();
        void DisableCommunication();
        bool IgnoreDeviceID { get; set; }
        IProtocolParameters Parameters { get; set; }
        ushort DeviceID { get; }
        /// <summary>
        /// Dispose is declared again with new, so a call through this interface and a call through
        /// IDisposable may reach different methods in an implementation.
        /// </summary>
        new void Dispose();
        void EnableCommunication();
        bool IsConnectionEnabled();
        string ConnectionString();
    }
}
