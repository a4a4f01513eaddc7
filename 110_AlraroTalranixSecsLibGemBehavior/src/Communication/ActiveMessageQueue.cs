using System;
using System.Threading;

using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Communication
{
    /// <summary>
    /// Runs one background thread that takes dispatched transactions in arrival order and raises
    /// NewMessageReceived for each. The thread starts in the constructor, before any handler can be
    /// attached.
    /// </summary>
    public class ActiveMessageQueue
    {
        #region Attributes
        private Thread receiveThread;
        private MessageQueue messageQueue = new MessageQueue();
        private bool bStop;
        private ManualResetEvent receiveEvent = new ManualResetEvent(false);
        private Alraro.Logger.ILogger logger;
        #endregion

        #region Properties
        /// <summary>
        /// Returns whether the active object is stopped or not
        /// </summary>
        public bool Stopped
        {
            get { return bStop; }
        }
        #endregion

        #region Events
        /// <summary>
        /// The new message received event.
        /// 
        /// It is triggered after retrieving a new message.
        /// </summary>
        public event EventHandler<MessageQueueEventArgs> NewMessageReceived;
        /// <summary>
        /// The new message received event.
        /// 
        /// It is triggered after retrieving a new message.
        /// </summary>
        protected virtual void OnNewMessageReceived(MessageQueueEventArgs e)
        {
            if (NewMessageReceived != null)
                NewMessageReceived(this, e);
            else
                logger.Warning("No event handler for message received event attached!");
        }

        /// <summary>
        /// Send message event
        /// 
        /// Triggered if the current active object wants to send a
        /// message to the host
        /// </summary>
        public event EventHandler<MessageQueueEventArgs> SendMessageEvent;
        /// <summary>
        /// Send message event
        /// 
        /// Triggered if the current active object wants to send a
        /// message to the host
        /// </summary>
        protected virtual void OnSendMessageEvent(MessageQueueEventArgs e)
        {
            if (SendMessageEvent != null)
                SendMessageEvent(this, e);
            else
                logger.Warning("No event handler for send message event attached!");
        }
        #endregion

        public ActiveMessageQueue()
            : base()
        {
            logger = Alraro.Logger.LogManager.GetInstance().CreateLogger("MessageQueue");

            ThreadStart ts = new ThreadStart(ThreadReceiveLoop);
            receiveThread = new Thread(ts);
            receiveThread.Start();
        }
        
        /// <summary>
        /// Stops the active message queue
        /// </summary>
        public void Dispose()
        {
            // Only sets the stop flag and wakes the thread. The loop ends after the transaction in
            // progress, and anything still queued is not processed.
            bStop = true;
            receiveEvent.Set();
        }
        
        /// <summary>
        /// Dispatches a transaction to this active message
        /// object. The transaction will be enqueued in the
        /// message queue and will be processed by the receive
        /// thread.
        /// </summary>
        /// <param name="t">the transaction</param>
        public void DispatchMessage(Transaction t)
        {
            // Marked before queuing so MessageHandler.DispatchMessage, which checks this flag
            // after the consumers run, does not send its own unrecognized-function reply for a
            // transaction this queue answers later.
            t.WillBeHandledLater = true;
            lock(messageQueue)
            {
                messageQueue.Enqueue(t);
            }
            // Wakes the receive thread now rather than at its next 1000 ms poll.
            receiveEvent.Set();
        }

        #region Receive thread
        private void ThreadReceiveLoop()
        {
            while (!bStop)
            {
                try
                {
                    if (messageQueue.Count > 0)
                    {
                        Transaction t = null;
                        lock (messageQueue)
                        {
                            t = messageQueue.Dequeue();
                        }
                        if (t != null)
                        {
                            ProcessTransaction(t);
                        }
                        Thread.Sleep(0);
                    }
                    else
                    {
                        receiveEvent.Reset();
                        // The timeout also lets the loop recheck bStop and the queue when no Set
                        // arrives.
                        receiveEvent.WaitOne(1000, false);
                    }
                }
                catch (Exception e)
                {
                    // An exception escaping here discards every queued transaction, not only the
                    // one that failed.
                    logger.Error(e.Message);
                    lock (messageQueue)
                    {
                        messageQueue.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Processes a transaction
        /// 
        /// Checks whether the function code of the primary message
        /// is know in this active object. If the function code
        /// is not know, an appropriate reply message is built.
        /// 
        /// The transaction object will be forwarded to the registered
        /// event handler for processing but is not answered by
        /// this active object.
        /// </summary>
        /// <param name="transaction">the transaction</param>
        private void ProcessTransaction(Transaction transaction)
        {
            try
            {
                OnNewMessageReceived(new MessageQueueEventArgs(transaction));

                // Still open after the handlers ran means no handler answered. A reply is owed
                // only when the primary is unrecognized or expects a reply.
                if (transaction.IsOpen)
                {
                    if (transaction.Primary.GetType() == typeof(UnknownReservedMessage) || transaction.Primary.ReplyOption == MessageReplyOption.WITHREPLY)
                    {
                        transaction.AddSecondary(UnrecognizedFunctionType.Create(transaction.MessageHeader));
                        OnSendMessageEvent(new MessageQueueEventArgs(transaction));
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                if (transaction.IsOpen)
                {
                    if (transaction.Primary.GetType() == typeof(UnknownReservedMessage) || transaction.Primary.ReplyOption == MessageReplyOption.WITHREPLY)
                    {
                        // A handler that throws is answered with illegal data instead, under the
                        // same reply conditions as the normal path.
                        transaction.AddSecondary(IllegalData.Create(transaction.MessageHeader));
                        OnSendMessageEvent(new MessageQueueEventArgs(transaction));
                    }
                }
            }
        }
        #endregion
    }
}
