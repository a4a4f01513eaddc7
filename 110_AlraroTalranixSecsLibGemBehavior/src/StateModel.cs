/*
 * Abstract base for state machines that run on their own background thread. Derived classes
 * register States with AddState; TriggerTransition makes one of them current and signals a
 * ManualResetEvent. The thread then calls the current state's delegate about every millisecond
 * until the state calls EnableWait to block it again. Transitions and delegate calls lock the same
 * instance, so a transition never interleaves with a running delegate. Incoming SECS transactions
 * reach subclasses through MessageReceivedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Alraro.Logger;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Common;

namespace Alraro.Talranix.SecsLib.Gem.Behavior
{
    public abstract class StateModel : IMessageConsumer
    {
        #region Properties
        protected bool Enabled
        {
            get;
            set;
        }

        public String Name
        {
            get;
            protected set;
        }
        public State CurrentState
        {
            get;
            private set;
        }

        protected Dictionary<int, State> states = new Dictionary<int, State>();

        private Object lockObj = new Object();
        protected MessageHandler m_messageHandler = null;
        #endregion

        #region Constructors
        protected StateModel()
        {
            Name = "StateModel";
            CurrentState = null;

            // The event starts unsignalled, so the worker thread blocks until the first
            // TriggerTransition or WakeUp.
            m_eventWakeup = new ManualResetEvent(false);

            ThreadStart threadStart = new ThreadStart(ThreadLoop);
            m_thread = new Thread(threadStart);
            m_thread.Name = Name;
            // The thread starts here, before any derived constructor has run, and takes the name
            // held at this point.
            m_thread.Start();
            Enabled = false;
        }
        #endregion

        #region Protected
        protected event EventHandler<MessageEventArgs> MessageReceivedEvent;
        protected virtual void OnMessageReceivedEvent(MessageEventArgs e)
        {
            if (MessageReceivedEvent != null)
            {
                MessageReceivedEvent(this, e);
            }
        }
        #endregion

        #region Public

        public virtual void Dispose()
        {
            // Setting the flag before the event lets the loop wake, finish one pass and exit;
            // Abort follows if the thread has not ended within one second.
            m_bStop = true;
            m_eventWakeup.Set();
            m_thread.Join(1000);
            m_thread.Abort();
        }

        public virtual void EnableStateModel()
        {
            Enabled = true;
        }

        public void TriggerTransition(int key)
        {
            lock (this)
            {
                // An unregistered key throws KeyNotFoundException here and leaves the current
                // state unchanged.
                CurrentState = states[key];
                CurrentState.FirstInvoke = true;
                logger.Debug("Trigger transition - new state " + CurrentState.Key);
            }
            m_eventWakeup.Set();
        }
        #endregion

        #region Helper
        private void ThreadLoop()
        {
            try
            {
                m_bStop = false;
                do
                {
                    // The event is manual-reset, so once set it stays set and this wait returns at
                    // once on every pass until EnableWait resets it.
                    m_eventWakeup.WaitOne();
                    lock (this)
                    {
                        if (CurrentState != null)
                        {
                            CurrentState.InvokeStateDelegate();
                        }
                    }
                    Thread.Sleep(1);
                } while (!m_bStop);
            }
            catch (ThreadAbortException)
            {

            }
        }

        protected void AddState(State state)
        {
            // A duplicate key throws ArgumentException from Dictionary.Add.
            states.Add(state.Key, state);
        }

        protected void EnableWait()
        {
            // A state delegate calls this so that the next loop pass blocks until the next
            // transition or WakeUp.
            m_eventWakeup.Reset();
        }

        protected void WakeUp()
        {
            m_eventWakeup.Set();
        }

        public void SetMessageHandler(MessageHandler handler)
        {
            m_messageHandler = handler;
        }

        public void PostSecsMessage(Transaction transaction)
        {
            // Raises MessageReceivedEvent synchronously on the caller's thread.
            OnMessageReceivedEvent(new MessageEventArgs(transaction));
        }

        public virtual MessageIdentifier GetIdentifier()
        {
            return MessageIdentifier.CommunicationIdentifier;
        }
        #endregion

        #region Fields
        protected ILogger logger;
        private Boolean m_bStop;
        private ManualResetEvent m_eventWakeup;
        private Thread m_thread;
        #endregion
    }
}
