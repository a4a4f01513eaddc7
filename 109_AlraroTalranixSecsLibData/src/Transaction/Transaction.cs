/*
 * Tracks one request-and-reply exchange. A Transaction holds the primary message, a transaction
 * id, an optional secondary message, a failure state, an optional ten-byte header and a wait
 * handle. MessageEventArgs carries a transaction to event handlers. A waiter gets a
 * ManualResetEvent from CreateNotifyEvent. Another party calls AddSecondary or SetFailed, then
 * NotifyAll, to release the waiter. Adding a secondary closes the transaction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Transaction
{

    public class MessageEventArgs : EventArgs
    {
        public Alraro.Talranix.SecsLib.Data.Transaction.Transaction Transaction { get; private set; }
        public MessageEventArgs(Alraro.Talranix.SecsLib.Data.Transaction.Transaction transaction) 
        { 
            Transaction = transaction; 
        }        
    }

    public class Transaction
    {
        /// <summary>
        /// Holds at most one event, because CreateNotifyEvent clears the list before adding.
        /// </summary>
        private List<ManualResetEvent> m_evenList;

        public BinaryItem MessageHeader { get; private set; }
        public MessageIdentifier Identifier { get; private set; }

        private TransactionFailure transactionFailure;
        public bool IsFailed { get { return transactionFailure != TransactionFailure.NoFailure; } }
        public TransactionFailure Failure { get { return transactionFailure; } }
        public Message Primary { get; private set; }
        public Message Secondary { get; private set; }
        public TransactionItem TransactionId { get; private set; }
        public bool IsOpen { get; private set; }
        public bool WillBeHandledLater { get; set; }

        /// <summary>
        /// The primary may be null here; when given, it must have an odd function. The caller
        /// supplies the transaction id.
        /// </summary>
        public Transaction(MessageIdentifier identifier, Message primary, TransactionItem item)
        {
            Identifier = identifier;
            if (primary != null && !primary.IsPrimary)
            {
                throw new SecsLibException("Not a primary message");
            }
            Primary = primary;
            TransactionId = item;
            IsOpen = true;
            transactionFailure = TransactionFailure.NoFailure;
            WillBeHandledLater = false;
        }

        /// <summary>
        /// Starts as failed with InvalidMessage and has no primary; IsOpen keeps its default of
        /// false.
        /// </summary>
        public Transaction(MessageIdentifier identifier, ISecsCommunication comm)
        {
            Identifier = identifier;
            transactionFailure = TransactionFailure.InvalidMessage;
            TransactionId = comm.CreateTransactionItem();
            WillBeHandledLater = false;
        }

        /// <summary>
        /// The primary is read without a null check, and the id is drawn from the communication
        /// object.
        /// </summary>
        public Transaction(MessageIdentifier identifier, Message primary, ISecsCommunication comm)
        {
            Identifier = identifier;
            if (!primary.IsPrimary) { throw new SecsLibException("Not a primary message"); }
            Primary = primary;
            TransactionId = comm.CreateTransactionItem();
            IsOpen = true;
            transactionFailure = TransactionFailure.NoFailure;
            WillBeHandledLater = false;
        }

        /// <summary>
        /// Replaces any earlier event, so only the latest waiter is signalled. The event starts
        /// unsignalled and, being manual-reset, stays set once NotifyAll sets it.
        /// </summary>
        public ManualResetEvent CreateNotifyEvent()
        {
            ManualResetEvent evenA = new ManualResetEvent(false);
            if (m_evenList == null) { m_evenList = new List<ManualResetEvent>(); }
            lock (this)
            {
                m_evenList.Clear();
                m_evenList.Add(evenA);
            }
            return evenA;
        }

        public void NotifyAll()
        {
            if (m_evenList != null)
            {
                lock (this)
                {
                    foreach (ManualResetEvent evenA in m_evenList)
                    {
                        evenA.Set();
                    }
                }
            }
        }

        public void AddSecondary(Message message)
        {
            if (message != null)
            {
                // Stream 9 replies and function-zero replies skip the pairing check. Otherwise the
                // secondary function must be the primary's function plus one. For example, a
                // primary S1F1 accepts S1F2 but rejects S1F4. The streams are not compared. A null
                // message is ignored and leaves the transaction open.
                if (message.Stream != 9 && message.Function != 0 && Primary.Function != message.Function - 1)
                {
                    throw new SecsLibException("Invalid secondary message number");
                }
                Secondary = message;
                IsOpen = false;
            }
        }

        public void SetFailed(TransactionFailure failure)
        {
            this.transactionFailure = failure;
        }

        public void AttachMessageHeader(byte[] header)
        {
            // The header must be exactly ten bytes.
            if (header.Length != 10)
            {
                throw new SecsLibException("Invalid message header (MHEAD)");
            }
            MessageHeader = new BinaryItem(header);
        }
    }
}
