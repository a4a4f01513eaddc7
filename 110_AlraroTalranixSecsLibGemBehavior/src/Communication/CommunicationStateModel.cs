using System;
using System.Threading;

using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.CustomException;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Communication
{
    #region CommunicationStateModel
    /// <summary>
    /// Describes the COMMUNICATING state model according to the E30 GEM
    /// specification.
    /// 
    /// The communication state model describes whether the EQUIPMENT and
    /// the HOST are able to communicate with each other.
    /// </summary>
    public class CommunicationStateModel : StateModel
    {
        #region Events
        /// <summary>
        /// State change event
        /// 
        /// This event is triggered if the state of the module is changed.
        /// </summary>
        public event EventHandler<CommStateEventArgs> CommStateChangedEvent;
        /// <summary>
        /// State change event
        /// 
        /// This event is triggered if the state of the module is changed.
        /// </summary>
        protected virtual void OnCommStateChangedEvent(CommStateEventArgs e)
        {
            if (CommStateChangedEvent != null)
                CommStateChangedEvent(this, e);
        }

        /// <summary>
        /// Establish communication event
        /// 
        /// Will be triggered when a S1,F13 should be build
        /// </summary>
        public event EventHandler<EstablishCommunicationEventArgs> EstablishCommunicationEvent;
        /// <summary>
        /// Establish communication event
        /// 
        /// Will be triggered when a S1,F13 should be build
        /// </summary>
        protected virtual void OnEstablishCommunicationEvent(EstablishCommunicationEventArgs e)
        {
            if (EstablishCommunicationEvent != null)
                EstablishCommunicationEvent(this, e);
        }
        #endregion

        /// <summary>
        /// Shared instance. MessageHandler reads IsCommunicating through Instance to decide which
        /// messages may pass before communication is established.
        /// </summary>
        private static CommunicationStateModel instance = null;

        #region Attributes
        /// <summary>
        /// Holds the equipment's own outstanding S1,F13 or are-you-there request. A reply counts
        /// only if its transaction id matches this one.
        /// </summary>
        private Transaction m_transactionEq;
        /// <summary>
        /// Holds the host's S1,F13 until the CrFromHost state answers it.
        /// </summary>
        private Transaction m_transactionHost;
        /// <summary>
        /// Set when S1,F14 arrives in WaitDelay, or on Dispose, so the 10000 ms retry wait ends
        /// early.
        /// </summary>
        private ManualResetEvent commDelay = new ManualResetEvent(false);
        #endregion

        #region Properties
        /// <summary>
        /// Singleton instance of the communication state model
        /// </summary>
        public static CommunicationStateModel Instance
        {
            get
            {
                if (instance == null)
                    instance = new CommunicationStateModel();

                return instance;
            }
        }

        /// <summary>
        /// Indicates the current status of the communication state
        /// </summary>
        public CommStates CommState
        {
            get { return (CommStates)((CommunicationState)CurrentState).State; }
        }

        /// <summary>
        /// Indicates whether the state model should try to connect
        /// to the host or not
        /// </summary>
        public bool ConnectionEnabled { get; set; }

        /// <summary>
        /// Get or set the timeout value for establish communication connection
        /// </summary>
        public uint EstablishCommunicationsTimeout { get; set; }

        /// <summary>
        /// Indicates whether the EQUIPMENT is allowed to try to establish
        /// a communication connection or not
        /// </summary>
        public bool DisableEqInitConnect { get; set; }

        /// <summary>
        /// Indicates whethe the communication is enabled or not
        /// </summary>
        public bool IsCommunicating { get; private set; }
        #endregion

        /// <summary>
        /// Creates a new communication state model.
        /// 
        /// The module will not connect to HOST immediately. A connection
        /// will only be established if the model is enabled and its
        /// EnableStateModel method is invoked.
        /// </summary>
        private CommunicationStateModel()
            : base()
        {
            logger = Alraro.Logger.LogManager.GetInstance().CreateLogger("CommStateModel");
            ConnectionEnabled = false;
            Name = "CommunicationStateModel";
            // Each state is keyed by its CommStates value, which TriggerTransition and
            // CurrentState.Key use.
            AddState(new CommunicationState(CommStates.Disabled, StateDisabled));
            AddState(new CommunicationState(CommStates.EqInitiatedConnect, StateEqInitiatedConnect));
            AddState(new CommunicationState(CommStates.WaitCra, StateWaitCra));
            AddState(new CommunicationState(CommStates.WaitDelay, StateWaitDelay));
            AddState(new CommunicationState(CommStates.CrFromHost, StateCrFromHost));
            AddState(new CommunicationState(CommStates.EnabledCommunicating, StateEnabled));
            m_transactionEq = null;
            m_transactionHost = null;
            MessageReceivedEvent += CommunicationStateModel_MessageReceivedEvent;
            logger.Debug("Created communication state module");
        }

        /// <summary>
        /// Triggered when the active object has received a new message
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the message event argument</param>
        private void CommunicationStateModel_MessageReceivedEvent(
            object sender,
            MessageEventArgs e)
        {
            CommStates state = (CommStates)CurrentState.Key;
            // In Disabled every message is dropped without a reply, including a host S1,F13.
            if (state == CommStates.Disabled)
            {
                logger.Debug("Communication state is disabled. Ignore message");
                return;
            }

            Transaction t = e.Transaction;
            if (t.IsOpen)
            {
                if (t.Primary.IsMessage(1, 13))
                {
                    // While already communicating, or between retries, a host S1,F13 is
                    // acknowledged at once with no state change. Otherwise CrFromHost acknowledges
                    // it and moves to EnabledCommunicating.
                    if (IsCommunicating || CurrentState.Key == (int)CommStates.WaitDelay)
                    {
                        SendS1F14(t);
                    }
                    else
                    {
                        m_transactionHost = t;
                        TriggerTransition((int)CommStates.CrFromHost);
                    }
                }
            }
            else
            {
                // Closed transactions are replies to requests the equipment sent.
                if (state == CommStates.WaitCra)
                {
                    if (t.IsFailed)
                    {
                        // A failed request, such as one with no reply, goes back to WaitDelay and
                        // is sent again after the delay.
                        TriggerTransition((int)CommStates.WaitDelay);
                        return;
                    }

                    if (m_transactionEq.TransactionId != null && t.TransactionId.TransactionId == m_transactionEq.TransactionId.TransactionId)
                    {
                        if (!IsCommunicating)
                        {
                            TriggerTransition((int)CommStates.EnabledCommunicating);
                        }
                        m_transactionEq = null;
                        return;
                    }
                }
                else if (state == CommStates.WaitDelay)
                {
                    // WaitCra moves to WaitDelay right after sending, so the S1,F14 reply normally
                    // arrives in this state. The previous flag is kept so the transition fires
                    // only on the first acknowledge.
                    if (t.Secondary.IsMessage(1, 14))
                    {
                        logger.Debug("Received S1,F14 message");
                        bool commState = IsCommunicating;
                        IsCommunicating = true;
                        commDelay.Set();
                        if (!commState)
                        {
                            TriggerTransition((int)CommStates.EnabledCommunicating);
                        }
                        return;
                    }
                }
                else
                {
                    // In the other states, only wakes callers blocked on this transaction.
                    t.NotifyAll();
                }
            }
        }

        public override void Dispose()
        {
            // Wakes a pending WaitDelay so shutdown does not wait out the 10000 ms.
            commDelay.Set();
            base.Dispose();
        }

        /// <summary>
        /// Enables the communication state model
        /// </summary>
        public override void EnableStateModel()
        {
            base.EnableStateModel();
            // Enabling always starts in Disabled. EnableCommunicationEq then moves on to
            // EqInitiatedConnect.
            TriggerTransition((int)CommStates.Disabled);
        }


        /// <summary>
        /// Returns the unique message identifier for this object.
        /// </summary>
        /// <returns>a new message identifier</returns>
        public override MessageIdentifier GetIdentifier()
        {
            return MessageIdentifier.COMMUNICATIONSTATE;
        }

        /// <summary>
        /// Establishes the communication with the HOST new.
        /// 
        /// Please note that the communication is established when the
        /// function returns.
        /// </summary>
        /// <returns>success</returns>
        public bool AreYouThere()
        {
            // Only checks an established link. Returns false without sending anything when not
            // communicating.
            if (!IsCommunicating)
                return false;

            Message prim = AreYouThereRequestMessage.Create();
            m_transactionEq = m_messageHandler.CreateTransaction(MessageIdentifier.COMMUNICATIONSTATE, prim);
            // Waits at most 5000 ms. A timeout, like a failed transaction, returns false.
            if (!m_messageHandler.SendMessage(m_transactionEq, 5000))
                return false;
            if (m_transactionEq.IsFailed)
            {
                logger.Error("Transaction failed reason: " + m_transactionEq.Failure.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends the communication with the HOST
        /// </summary>
        public void DisableCommunicationEq()
        {
            if (!Enabled)
                return;
            
            if (CurrentState.Key != (int)CommStates.Disabled)
                TriggerTransition((int)CommStates.Disabled);
        }

        /// <summary>
        /// Starts the communication with the HOST (if configured)
        /// </summary>
        public void EnableCommunicationEq()
        {
            if (!Enabled)
                return;

            if (CurrentState.Key == (int)CommStates.Disabled)
                TriggerTransition((int)CommStates.EqInitiatedConnect);
        }

        /// <summary>
        /// This is the state handler for the state CrFromHost.
        /// 
        /// The method checks whether a transaction received by the HOST starts the
        /// communication transition.
        /// </summary>
        /// <param name="state">the current state</param>
        protected void StateCrFromHost(State state)
        {
            // The message event stores the host S1,F13 before triggering this state, so reaching
            // it without one is a model error.
            if (m_transactionHost != null)
            {
                SendS1F14(m_transactionHost);
                TriggerTransition((int)CommStates.EnabledCommunicating);
                return;
            }
            throw new SecsLibException("Invalid constrains in state " + CommStates.CrFromHost.ToString());
        }

        /// <summary>
        /// Lifecyle method for the state disabled
        /// </summary>
        /// <param name="state"></param>
        protected void StateDisabled(State state)
        {
            // State handlers are called repeatedly while their state is current. Entry actions run
            // only on the first call.
            if (state.FirstInvoke)
            {
                if (m_messageHandler != null)
                {
                    // Drops sends still queued. The secsComm link itself is not closed here.
                    m_messageHandler.DisableCommunication();
                }
                IsCommunicating = false;
                OnCommStateChangedEvent(new CommStateEventArgs(CommStates.Disabled));
            }
        }

        /// <summary>
        /// Lifecyle method for the state enabled
        /// </summary>
        /// <param name="state"></param>
        protected void StateEnabled(State state)
        {
            if (state.FirstInvoke)
            {
                IsCommunicating = true;

                logger.Debug("Communication enabled");
                OnCommStateChangedEvent(new CommStateEventArgs(CommStates.EnabledCommunicating));
            }

            EnableWait();
        }

        protected void StateEqInitiatedConnect(State state)
        {
            // Polls every 200 ms until connecting is enabled and equipment-initiated connect is
            // allowed.
            if (!ConnectionEnabled || DisableEqInitConnect)
            {
                Thread.Sleep(200);
                return;
            }

            Thread.Sleep(100);
            TriggerTransition((int)CommStates.WaitCra);
        }

        /// <summary>
        /// This is the state handler for the state WaitCra.
        /// 
        /// The method sends the initial communication message and waits for
        /// the response.
        /// </summary>
        /// <param name="state">the current state</param>
        protected void StateWaitCra(State state)
        {
            if (state.FirstInvoke)
            {
                SendS1F13();
                // Moves to WaitDelay without waiting for the reply. The reply is handled in the
                // message event.
                TriggerTransition((int)CommStates.WaitDelay);
            }
            Thread.Sleep(1);
        }
        /// <summary>
        /// This is the state handler for the state WaitDelay.
        /// 
        /// The method checks whether an EstablishCommunicationAcknowledge message
        /// has already arrived. If not, the method waits for the defined period
        /// and sends the communication message again.
        /// </summary>
        /// <param name="state">the current state</param>
        protected void StateWaitDelay(State state)
        {
            commDelay.Reset();
            // Waits at most 10000 ms, then, unless acknowledged, re-enters WaitCra, which sends
            // S1,F13 again.
            commDelay.WaitOne(10000, false);
            if (!IsCommunicating)
                TriggerTransition((int)CommStates.WaitCra);
        }

        #region Utility methods
        /// <summary>
        /// Sends an S1,F13 message to the host
        /// </summary>
        /// <returns>success</returns>
        private bool SendS1F13()
        {
            logger.Debug("Send S1,F13 message");
            if (m_messageHandler != null)
            {
                EstablishCommunicationEventArgs e = new EstablishCommunicationEventArgs();
                // Handlers fill MDLN and SOFTREV. Without a handler both stay String.Empty.
                OnEstablishCommunicationEvent(e);
                Message prim = EstablishCommunicationsRequestMessage.Create(e.MDLN, e.SOFTREV);
                m_transactionEq = m_messageHandler.CreateTransaction(MessageIdentifier.COMMUNICATIONSTATE, prim);
                // Blocks until the transaction is notified, with no timeout.
                m_messageHandler.SendMessage(m_transactionEq);
                
                if (m_transactionEq.IsFailed)
                {
                    logger.Error("Transaction failed reason: " + m_transactionEq.Failure.ToString());
                }
                return !m_transactionEq.IsFailed;
            }
            // Without a message handler nothing is sent, yet success is reported.
            return true;
        }
        /// <summary>
        /// Sends an S1,F14 message to the host
        /// </summary>
        private void SendS1F14(Transaction t)
        {
            logger.Debug("Send S1,F14 message");
            if (m_messageHandler != null)
            {
                EstablishCommunicationEventArgs e = new EstablishCommunicationEventArgs();
                OnEstablishCommunicationEvent(e);
                Message sec = EstablishCommunicationsRequestAcknowledgeMessage.Create(0, e.MDLN, e.SOFTREV);
                t.AddSecondary(sec);
                // Queues the reply and returns without waiting for it to be sent.
                m_messageHandler.PostMessage(t);
            }
        }
        #endregion
    }
    #endregion
}
