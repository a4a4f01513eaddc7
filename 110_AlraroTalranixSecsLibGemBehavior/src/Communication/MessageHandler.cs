using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.Behavior.Control;
using Alraro.Logger;
using System.Collections.Concurrent;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Communication
{
    #region MessageQueue
    /// <summary>
    /// Enqueue, Dequeue and Clear each take a private lock. They hide the base methods, so calls
    /// made through a Queue&lt;Transaction&gt; reference skip the lock. Count is not locked.
    /// </summary>
    public class MessageQueue : Queue<Transaction>
    {
        private object objLock = new object();

        /// <summary>
        /// Clears the queue in a thread-save way
        /// </summary>
        public new void Clear()
        {
            lock (objLock)
            {
                base.Clear();
            }
        }

        /// <summary>
        /// Enqueues an item in a thread-save way
        /// </summary>
        /// <param name="item"></param>
        public new void Enqueue(Transaction item)
        {
            lock (objLock)
            {
                base.Enqueue(item);
            }
        }
        /// <summary>
        /// Dequeues an item in a thread-save way
        /// </summary>
        public new Transaction Dequeue()
        {
            lock (objLock)
            {
                return base.Dequeue();
            }
        }
    }
    #endregion
    #region MessageQueueEventArgs
    /// <summary>
    /// Event argument object for message queue event.
    /// </summary>
    public class MessageQueueEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Returns the transaction that will posted via this event
        /// </summary>
        public Transaction Transaction { get; private set; }
        #endregion

        /// <summary>
        /// Creates a new event argument with the given transaction
        /// </summary>
        /// <param name="t">the transaction</param>
        public MessageQueueEventArgs(Transaction t) : base()
        {
            Transaction = t;
        }
    }
    #endregion    
    #region MessageHandler
    /// <summary>
    /// The entry point for all messages
    /// </summary>
    public class MessageHandler
    {
        #region Attributes
        #region Logging utils
        private Alraro.Logger.ILogger logger;
        #endregion
        #region Queue utils
        /// <summary>
        /// Two worker threads: one passes the send queue to secsComm, the other passes the receive
        /// queue to DispatchMessage.
        /// </summary>
        private MessageQueue m_receiveQueue;
        private MessageQueue m_sendQueue;
        private Thread m_threadSend;
        private Thread m_threadReceive;
        private ManualResetEvent m_eventSend;
        private ManualResetEvent m_eventReceive;
        #endregion
        #region Protocol objects
        private ISecsCommunication secsComm = null;
        private ControlStateModel controlStateModel = null;
        #endregion
        #region Consumer objects
        /// <summary>
        /// Consumers are grouped by stream, then keyed by identifier. Every consumer of a stream is
        /// offered each transaction of that stream.
        /// </summary>
        private Dictionary<byte, Dictionary<MessageIdentifier, IMessageConsumer>> m_consumerList = new Dictionary<byte, Dictionary<MessageIdentifier, IMessageConsumer>>();
        #endregion
        private bool m_bStop;
        #endregion

        /// <summary>
        /// Creates a new message handler
        /// </summary>
        public MessageHandler(ISecsCommunication communication, ControlStateModel controlStateModel)
        {
            this.controlStateModel = controlStateModel;
            logger = LogManager.GetInstance().CreateLogger("MessageHandler");

            m_receiveQueue = new MessageQueue();
            m_sendQueue = new MessageQueue();
            m_eventSend = new ManualResetEvent(false);
            m_eventReceive = new ManualResetEvent(false);

            ThreadStart ts = new ThreadStart(ThreadSendLoop);
            m_threadSend = new Thread(ts);
            m_threadSend.Name = "MessageHandler-Send-Thread";

            ThreadStart tr = new ThreadStart(ThreadReceiveLoop);
            m_threadReceive = new Thread(tr);
            m_threadReceive.Name = "MessageHandler-Receive-Thread";

            secsComm = communication;
            secsComm.ConnectEvent += secsComm_ConnectEvent;
            secsComm.DisconnectEvent += secsComm_DisconnectEvent;
            secsComm.MessageReceivedEvent += secsComm_MessageReceivedEvent;
            secsComm.MessageReplyTimeoutEvent += secsComm_MessageReplyTimeoutEvent;
            secsComm.SendMessageCompleteEvent += secsComm_SendMessageCompleteEvent;
            secsComm.MessageErrorEvent += new EventHandler<MessageEventArgs>(secsComm_MessageErrorEvent);

            // Started last, so every field the loops read is already set.
            m_threadSend.Start();
            m_threadReceive.Start();
        }

        /// <summary>
        /// Releases all acquired resources
        /// </summary>
        public void Dispose()
        {
            // Each thread gets 1000 ms to leave its loop before Abort. Transactions still queued
            // are then discarded.
            m_bStop = true;
            m_eventSend.Set();
            m_eventReceive.Set();
            m_threadSend.Join(1000);
            m_threadSend.Abort();
            m_threadReceive.Join(1000);
            m_threadReceive.Abort();

            m_sendQueue.Clear();
            m_receiveQueue.Clear();
        }

        #region Send and Receive Thread Loop
        /// <summary>
        /// This method implements the loop for the thread that is responsible
        /// for processing send requests.
        /// </summary>
        private void ThreadSendLoop()
        {
            try
            {
                do
                {
                    if (m_sendQueue.Count > 0)
                    {
                        Transaction t = null;
                        try
                        {
                            lock (m_sendQueue)
                            {
                                t = m_sendQueue.Dequeue();
                            }
                            // Completion arrives later through SendMessageCompleteEvent or
                            // MessageReplyTimeoutEvent, which release the waiters.
                            secsComm.SendMessage(t);
                        }
                        catch (Exception e)
                        {
                            // On a send failure the waiters are released so a blocking SendMessage
                            // returns. The transaction is not retried.
                            if (t != null)
                                t.NotifyAll();

                            logger.Error("Exception in send message handler");
                            logger.Error(e.Message);
                        }
                        Thread.Sleep(0);
                    }
                    else
                    {
                        m_eventSend.Reset();
                        m_eventSend.WaitOne(1000, false);
                    }
                } while (!m_bStop);
            }
            catch (ThreadAbortException tae)
            {
                logger.Error(tae.ToString());
            }
            catch (Exception e)
            {
                logger.Error("Exception in send message handler");
                logger.Error(e.Message);
            }
        }
        /// <summary>
        /// This method implements the loop for the thread that is responsible
        /// for processing receive requests.
        /// </summary>
        private void ThreadReceiveLoop()
        {
            try
            {
                do
                {
                    if (m_receiveQueue.Count > 0)
                    {
                        try
                        {
                            Transaction t = null;
                            lock (m_receiveQueue)
                            {
                                t = m_receiveQueue.Dequeue();
                            }

                            // Before communication is established, only closed transactions and
                            // host S1,F13 get through. Other open primaries are logged and dropped
                            // without a reply.
                            if (CommunicationStateModel.Instance.IsCommunicating || !t.IsOpen || t.Primary.IsMessage(1, 13))
                            {
                                DispatchMessage(t);
                            }
                            else
                            {
                                // Not allowed if in other state
                                logger.Error("Received message in not communication state");
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Error("Exception in receive message handler");
                            logger.Error(e.Message);
                        }
                        Thread.Sleep(0);
                    }
                    else
                    {
                        m_eventReceive.Reset();
                        m_eventReceive.WaitOne(1000, false);
                    }
                } while (!m_bStop);
            }
            catch (ThreadAbortException tae)
            {
                logger.Error(tae.ToString());
            }
            catch (Exception e)
            {
                logger.Error("Exception in receive message handler");
                logger.Error(e.Message);
                lock (m_receiveQueue)
                {
                    m_receiveQueue.Clear();
                }
            }
        }
        #endregion

        #region Secs Communication events
        /// <summary>
        /// Called by the communication manager if a message from the host
        /// has arrived.
        /// 
        /// The transaction will be enqueued in the receive queue
        /// for further processing.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the data</param>
        private void secsComm_MessageReceivedEvent(object sender, MessageEventArgs e)
        {
            bool acceptMessage = false;
            // primary s1f13 establish communication request
            if (e.Transaction.Primary.IsMessage(1, 13))
                acceptMessage = true;
            else
            {
                // check current control state
                if (CommunicationStateModel.Instance.IsCommunicating)
                {
                    // In REMOTE or LOCAL everything is accepted. Otherwise only S1,F17, or a
                    // transaction already holding an S1,F2 secondary, is accepted.
                    if (controlStateModel.ControlState == GemControlState.REMOTE || controlStateModel.ControlState == GemControlState.LOCAL)
                        acceptMessage = true;
                    else if (e.Transaction.Primary.IsMessage(1, 17))
                        acceptMessage = true;
                    else if (e.Transaction.Secondary != null && e.Transaction.Secondary.IsMessage(1, 2))
                        acceptMessage = true;
                }
            }

            if (acceptMessage)
            {
                logger.Debug("Message received from host");
                // process the transaction
                if (e.Transaction == null)
                {
                    logger.Error("Transaction object is null");
                    return;
                }
                // The receive thread is not signalled here, so it picks the transaction up at its
                // next poll, within about 1000 ms.
                lock (m_receiveQueue)
                {
                    m_receiveQueue.Enqueue(e.Transaction);
                }
            }
            else
            {
                // Rejected on a separate thread so this event handler returns without blocking for
                // up to 10000 ms.
                new Thread(() =>
                {
                    // reject the message
                    e.Transaction.AddSecondary(AbortTransactionMessage.Create(e.Transaction.Primary.Stream));

                    logger.Debug(e.Transaction.Secondary.ToShortString());

                    // When not communicating, the rejection reply is built but never sent.
                    if (CommunicationStateModel.Instance.IsCommunicating)
                    {
                        SendMessage(e.Transaction, 10000);
                    }
                }).Start();
            }
        }
        /// <summary>
        /// Called by the communication manager
        /// 
        /// Signals that the connection is dropped.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the data</param>
        private void secsComm_DisconnectEvent(object sender, EventArgs e)
        {
            logger.Debug("Communication disconnect event");
        }
        /// <summary>
        /// Called by the communication manager
        /// 
        /// Signals that the connection is established.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the data</param>
        private void secsComm_ConnectEvent(object sender, EventArgs e)
        {
            logger.Debug("Communication connect event");
        }
        /// <summary>
        /// Called by the communication manager
        /// 
        /// Signals a reply timeout after sending a request message.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the data</param>
        private void secsComm_MessageReplyTimeoutEvent(object sender, MessageEventArgs e)
        {
            logger.Debug("Communication message reply timout event");
            // Wakes callers blocked in SendMessage. Their timed wait then reports success even
            // though no reply came.
            e.Transaction.NotifyAll();
        }
        /// <summary>
        /// Called by the communication manager
        /// 
        /// Signals that the request message has successfully arrived at the host
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the data</param>
        private void secsComm_SendMessageCompleteEvent(object sender, MessageEventArgs e)
        {
            logger.Debug("Communication message send complete event ");
            e.Transaction.NotifyAll();
        }

        private void secsComm_MessageErrorEvent(object sender, MessageEventArgs e)
        {
            logger.Debug("Communication message error event");
            // Only message errors are queued. DispatchMessage answers them with illegal data.
            if (e.Transaction != null && e.Transaction.Failure == TransactionFailure.MessageError)
            {
                lock (m_receiveQueue)
                {
                    m_receiveQueue.Enqueue(e.Transaction);
                }
            }
        }
        #endregion

        public void EnableCommunication()
        {
            secsComm.EnableCommunication();
        }

        /// <summary>
        /// Stops the communication to the host
        /// </summary>
        public void DisableCommunication()
        {
            // Only empties the send queue. Nothing is called on secsComm.
            lock (m_sendQueue)
            {
                foreach (Transaction t in m_sendQueue)
                    t.NotifyAll();
                m_sendQueue.Clear();
            }
        }

        #region Public consumer management methods
        /// <summary>
        /// Registers a message consumer
        /// </summary>
        /// <param name="consumer">the consumer</param>
        /// <param name="stream">the message stream</param>
        public void RegisterMessageConsumer(IMessageConsumer consumer, byte stream)
        {
            if (!m_consumerList.ContainsKey(stream))
            {
                m_consumerList.Add(stream, new Dictionary<MessageIdentifier, IMessageConsumer>());
            }

            /* inject the message handler before registration as this method can
             * raise new messages */
            consumer.SetMessageHandler(this);
            // Dictionary.Add throws on a second consumer with the same identifier in one stream.
            // SetMessageHandler has already run on it by then.
            m_consumerList[stream].Add(consumer.GetIdentifier(), consumer);
        }

        /// <summary>
        /// Creates a new transaction with the given identifier
        /// </summary>
        /// <param name="identifier">the identifier</param>
        /// <param name="primary">the primary message</param>
        /// <returns>a transaction</returns>
        public Transaction CreateTransaction(MessageIdentifier identifier, Message primary)
        {
            Transaction t = new Transaction(identifier, primary, secsComm);
            return t;
        }
        /// <summary>
        /// Posts a new message to the HOST.
        /// 
        /// The method enqueues the message in the send queue and returns.
        /// </summary>
        /// <param name="transaction">the message transaction</param>
        public void PostMessage(Transaction transaction)
        {
            logger.Debug("Post message to host");
            // Before communication is established, only S1,F13 and stream 9 primaries are queued.
            // Others are logged and dropped, so a timed SendMessage returns false once its timeout
            // ends.
            if (CommunicationStateModel.Instance.IsCommunicating || transaction.Primary.IsMessage(1, 13) || transaction.Primary.Stream == 9)
            {
                lock (m_sendQueue)
                {
                    m_sendQueue.Enqueue(transaction);
                }
                m_eventSend.Set();
            }
            else
            {
                logger.Warning(String.Format("Message S{0},F{1} is not allowed in the current state", transaction.Primary.Stream, transaction.Primary.Function));
            }
        }
        /// <summary>
        /// Sends the given message and waits until the transaction
        /// is notified
        /// </summary>
        /// <param name="transaction">the transaction</param>
        public void SendMessage(Transaction transaction)
        {
            logger.Debug("Send message to host");
            // The notify event is created before posting, so a completion from the send thread
            // that arrives early is not missed.
            ManualResetEvent waitEvent = transaction.CreateNotifyEvent();
            bool queued = CommunicationStateModel.Instance.IsCommunicating || transaction.Primary.IsMessage(1, 13) || transaction.Primary.Stream == 9;
            PostMessage(transaction);
            // Waits with no limit until the transaction is notified, unless PostMessage drops it.
            if (queued)
                waitEvent.WaitOne();
        }
        /// <summary>
        /// Sends the given message and waits until the transaction
        /// is notified or the timeout elapses
        /// </summary>
        /// <param name="transaction">the transaction</param>
        /// <param name="timeout">the timeout in milliseconds</param>
        /// <returns>success indicator</returns>
        public bool SendMessage(Transaction transaction, int timeout)
        {
            logger.Debug("Send message to host");
            ManualResetEvent waitEvent = transaction.CreateNotifyEvent();
            PostMessage(transaction);
            bool success = waitEvent.WaitOne(timeout, false);
            if (!success)
            {
                logger.Error("Timeout while sending message");
            }
            return success;
        }

        public event EventHandler<UnhandledMessageEventArgs> UnhandledMessage;
        protected virtual void OnUnhandledMessage(UnhandledMessageEventArgs e)
        {
            if (UnhandledMessage != null)
                UnhandledMessage(this, e);
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Dispatches the given transaction.
        /// 
        /// The stream of the first message within the transaction will
        /// be checked. The transaction will be sent to the responsible
        /// message consumer if available. Otherwise, an UnknownStreamType
        /// UnknownFunctionType will be raised by creating an appropriate
        /// transaction.
        /// </summary>
        /// <param name="transaction">the transaction</param>
        private void DispatchMessage(Transaction transaction)
        {
            try
            {
                // Transactions queued by secsComm_MessageErrorEvent get an illegal data reply
                // without reaching any consumer.
                if (transaction.Failure == TransactionFailure.MessageError)
                {
                    transaction.AddSecondary(IllegalData.Create(transaction.MessageHeader));
                    
                    logger.Debug(transaction.Secondary.ToShortString());
                    
                    SendMessage(transaction, 5000);
                    
                    return;
                }

                byte stream = transaction.Primary.Stream;
                if (m_consumerList.ContainsKey(stream) && m_consumerList[stream] != null)
                {
                    // A consumer that replies closes the transaction. ActiveMessageQueue instead
                    // sets WillBeHandledLater, which stops the default replies below.
                    foreach (IMessageConsumer consumer in m_consumerList[stream].Values)
                    {
                        consumer.PostSecsMessage(transaction);
                    }
                    // UnhandledMessage listeners may supply a reply before the default
                    // unrecognized-function reply is built.
                    if (transaction.IsOpen && !transaction.WillBeHandledLater)
                    {
                        if (transaction.Primary.GetType() == typeof(UnknownReservedMessage) || transaction.Primary.ReplyOption == MessageReplyOption.WITHREPLY)
                        {
                            RaiseUnhandledMessage(transaction);
                        }
                    }
                    // IsOpen is checked again because RaiseUnhandledMessage may have answered the
                    // transaction.
                    if (transaction.IsOpen && !transaction.WillBeHandledLater && (transaction.Primary.GetType() == typeof(UnknownReservedMessage) || transaction.Primary.ReplyOption == MessageReplyOption.WITHREPLY))
                    {
                        transaction.AddSecondary(UnrecognizedFunctionType.Create(transaction.MessageHeader));
                        logger.Debug(transaction.Secondary.ToShortString());

                        if (CommunicationStateModel.Instance.IsCommunicating)
                        {
                            SendMessage(transaction, 5000);
                        }
                    }
                }
                else
                {
                    RaiseUnhandledMessage(transaction);
                    // Stream 9 primaries are reported to listeners but get no unrecognized-stream
                    // reply.
                    if (transaction.IsOpen && stream != 9)
                    {
                        transaction.AddSecondary(UnrecognizedStreamType.Create(transaction.MessageHeader));
                        logger.Debug(transaction.Secondary.ToShortString());
                        if (CommunicationStateModel.Instance.IsCommunicating)
                        {
                            SendMessage(transaction, 5000);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
            }
        }
        /// <summary>
        /// Creates and triggers a message unhandled event.
        /// </summary>
        /// <param name="transaction">the transaction</param>
        private void RaiseUnhandledMessage(Transaction transaction)
        {
            bool hasSecondaryMessage = false;
            // Taken before the event, because ea.Secondary starts out holding any existing
            // secondary.
            if (transaction.Secondary != null)
                hasSecondaryMessage = true;

            // A closed transaction without a secondary gives listeners nothing to report.
            if (!transaction.IsOpen && transaction.Secondary == null)
                return;

            UnhandledMessageEventArgs ea = new UnhandledMessageEventArgs(transaction.Primary, transaction.Secondary);
            OnUnhandledMessage(ea);
            // A listener's secondary is sent only if the transaction had none. Changing an
            // existing secondary has no effect.
            if (ea.Secondary != null && !hasSecondaryMessage)
            {
                transaction.AddSecondary(ea.Secondary);
                
                logger.Debug(transaction.Secondary.ToShortString());
                
                SendMessage(transaction, 5000);
            }
        }
        #endregion
    }

    #region UnhandledMessageEventArgs
    /// <summary>
    /// Listeners answer an unhandled message by setting Secondary. Primary can be set only at
    /// construction.
    /// </summary>
    public class UnhandledMessageEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// The primary message of the transaction
        /// </summary>
        public Message Primary { get; protected set; }
        /// <summary>
        /// The secondary message of the transaction
        /// </summary>
        public Message Secondary { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates new unhandled message data
        /// </summary>
        /// <param name="prim">the primary message</param>
        public UnhandledMessageEventArgs(Message prim)
            : base()
        {
            Primary = prim;
            Secondary = null;
        }
        /// <summary>
        /// Creates new unhandled message data
        /// </summary>
        /// <param name="prim">the primary message</param>
        /// <param name="sec">the secondary message</param>
        public UnhandledMessageEventArgs(Message prim, Message sec)
            : base()
        {
            Primary = prim;
            Secondary = sec;
        }
        #endregion
    }
    #endregion
    #endregion
}
