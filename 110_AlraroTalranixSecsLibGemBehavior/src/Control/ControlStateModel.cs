//
// ControlStateModel.cs
//

using System;
using System.Threading;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Control
{

    /// <summary>
    /// Passed to OnlineRequest subscribers when the host asks to go online. A subscriber sets
    /// Remote to choose OnlineRemote; if no subscriber sets it, it stays false and the request
    /// leads to OnlineLocal.
    /// </summary>
    public class OnlineRequestEventArgs : EventArgs
    {
        public bool Remote { get; set; }

        public OnlineRequestEventArgs()
            : base()
        {
        }
    }

    /// <summary>
    /// Control behavior according to GEM specification.
    /// </summary>
    public class ControlStateModel : StateModel
    {
        /// <summary>
        /// Steps inside the AttemptOnline state. RequestOnline sends AreYouThere, GrantOnline waits
        /// for its reply, and EventOnline and AckOnline each take one pass before the final
        /// transition.
        /// </summary>
        private enum SubState
        {
            RequestOnline,
            GrantOnline,
            EventOnline,
            AckOnline,
            Unknown
        }

        /// <summary>
        /// Created lazily by Instance and kept for the life of the process.
        /// </summary>
        private static ControlStateModel instance = null;

        private ControlStateModel.SubState subState;
        /// <summary>
        /// Target of an AttemptOnline run, read only when AckOnline is reached. A RequestOnline
        /// call made during AttemptOnline therefore changes where the run ends: true ends in
        /// OnlineRemote, false in OnlineLocal.
        /// </summary>
        private bool requestRemote = false;
        private Transaction m_transactionEq;

        /// <summary>
        /// Registers the message handler and adds the five control states, each keyed by its enum
        /// value. It then moves to the configured default state. That first transition raises no
        /// ControlStateChangingEvent; only the entered state's handler reports it.
        /// </summary>
        private ControlStateModel()
        {
            logger = LogManager.GetInstance().CreateLogger("ControlStateModel");
            Name = "ControlStateModel";

            MessageReceivedEvent += new EventHandler<MessageEventArgs>(ControlStateModel_MessageReceivedEvent);

            AddState(new ControlState(GemControlState.EquipmentOffline, new StateDelegate(StateEqOffline)));
            AddState(new ControlState(GemControlState.HostOffline, new StateDelegate(StateHostOffline)));
            AddState(new ControlState(GemControlState.AttemptOnline, new StateDelegate(StateAttemptOnline)));
            AddState(new ControlState(GemControlState.OnlineLocal, new StateDelegate(StateOnlineLocal)));
            AddState(new ControlState(GemControlState.OnlineRemote, new StateDelegate(StateOnlineRemote)));

            logger.Debug("Create control state module");
            logger.Info("Trigger transition to the DefaultState: " + EquipmentConfiguration.Instance.DefaultState);
            TriggerTransition((int)EquipmentConfiguration.Instance.DefaultState);
        }

        /// <summary>
        /// The first access builds the model, and the constructor already performs the transition
        /// to the configured default state.
        /// </summary>
        public static ControlStateModel Instance
        {
            get
            {
                if (instance == null)
                    instance = new ControlStateModel();
                return instance;
            }
        }

        public GemControlState ControlState
        {
            get
            {
                // The cast back is exact because every state was added with the integer value of
                // its GemControlState as key.
                return (GemControlState)CurrentState.Key;
            }
        }

        private ManualResetEvent commDelay = new ManualResetEvent(false);


        /// <summary>
        /// Raised before a transition only by the S1F15 handler and RequestEqOffline; other
        /// transitions raise only ControlStateChangedEvent.
        /// </summary>
        public event EventHandler<ControlStateEventArgs> ControlStateChangingEvent;
        protected virtual void OnControlStateChangingEvent(ControlStateEventArgs e)
        {
            if (ControlStateChangingEvent != null)
            {
                ControlStateChangingEvent.Invoke(this, e);
            }
        }

        public event EventHandler<OnlineRequestEventArgs> OnlineRequest;

        protected virtual void OnOnlineRequest(OnlineRequestEventArgs e)
        {
            if (OnlineRequest != null)
            {
                OnlineRequest.Invoke(this, e);
            }
        }

        /// <summary>
        /// Raised by the handlers of EquipmentOffline, HostOffline, OnlineLocal and OnlineRemote
        /// when FirstInvoke is set; AttemptOnline raises none.
        /// </summary>
        public event EventHandler<ControlStateEventArgs> ControlStateChangedEvent;
        protected virtual void OnControlStateChangedEvent(ControlStateEventArgs e)
        {
            if (ControlStateChangedEvent != null)
            {
                ControlStateChangedEvent.Invoke(this, e);
            }
        }

        /// <summary>
        /// Open transactions are host primaries; for S1F15 and S1F17 the handler builds the reply
        /// and sends it. Closed transactions carry replies to this equipment's own primaries and
        /// matter only while AttemptOnline waits in GrantOnline. Exceptions are logged and
        /// swallowed, so a failure after a transition leaves the new state in place.
        /// </summary>
        private void ControlStateModel_MessageReceivedEvent(object sender, MessageEventArgs e)
        {
            Transaction t = e.Transaction;
            try
            {
                if (t.IsOpen)
                {
                    // Host offline request. It is always acknowledged OK and moves to HostOffline
                    // with no check of the current state, so even EquipmentOffline changes. The
                    // reply is sent only while communicating, but the transition happens either
                    // way.
                    if (t.Primary.IsMessage(1, 15))
                    {
                        e.Transaction.AddSecondary(OfflineAcknowledgeMessage.Create(OfflineAcknowledge.OK));
                        logger.Debug(e.Transaction.Secondary.ToShortString());
                        if (CommunicationStateModel.Instance.IsCommunicating)
                        {
                            m_messageHandler.SendMessage(e.Transaction, 5000);
                        }
                        this.OnControlStateChangingEvent(new ControlStateEventArgs(GemControlState.HostOffline));
                        TriggerTransition((int)GemControlState.HostOffline);
                    }
                    else if (t.Primary.IsMessage(1, 17))
                    {
                        OnlineRequestEventArgs args = new OnlineRequestEventArgs();
                        // When either online state is current, the reply is AlreadyOnline and no
                        // subscriber is called.
                        if (ControlState == GemControlState.OnlineRemote
                            || ControlState == GemControlState.OnlineLocal)
                        {
                            e.Transaction.AddSecondary(OnlineAcknowledgeMessage.Create(OnlineAcknowledge.AlreadyOnline));
                        }
                        else
                        {

                            // Subscribers run before the state check, so they are also called from
                            // EquipmentOffline and AttemptOnline. In those states the reply is
                            // NotAllowed and args.Remote is ignored.
                            OnOnlineRequest(args);
                            if (ControlState == GemControlState.HostOffline)
                            {
                                if (args.Remote)
                                    TriggerTransition((int)GemControlState.OnlineRemote);
                                else
                                    TriggerTransition((int)GemControlState.OnlineLocal);

                                e.Transaction.AddSecondary(OnlineAcknowledgeMessage.Create(OnlineAcknowledge.OK));
                            }
                            else
                            {
                                e.Transaction.AddSecondary(OnlineAcknowledgeMessage.Create(OnlineAcknowledge.NotAllowed));
                            }
                        }

                        logger.Debug(e.Transaction.Secondary.ToShortString());
                        // Every branch above attaches a secondary, so this one send covers all
                        // three acknowledgements; when not communicating, the reply is built but
                        // not sent.
                        if (CommunicationStateModel.Instance.IsCommunicating)
                        {
                            m_messageHandler.SendMessage(e.Transaction, 5000);
                        }
                    }
                }
                else
                {
                    // Only the AreYouThere reply received during GrantOnline changes anything; all
                    // other replies are ignored here.
                    if (ControlState == GemControlState.AttemptOnline)
                    {
                        if (subState == SubState.GrantOnline)
                        {
                            // S1F2 advances the handshake and S1F0, the abort reply, drops the
                            // model to HostOffline. Any other reply leaves the substate at
                            // GrantOnline.
                            if (t.Secondary.IsMessage(1, 2))
                            {
                                this.subState = SubState.EventOnline;
                            }
                            else if (t.Secondary.IsMessage(1, 0))
                            {
                                this.TriggerTransition((int)GemControlState.HostOffline);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);
            }
        }
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Builds a date and time request in stream 2 and keeps the transaction in m_transactionEq.
        /// The transaction is created even when not communicating, in which case nothing is sent.
        /// </summary>
        public void SetHostTime()
        {
            DateTimeRequestMessage message = DateTimeRequestMessage.Create();
            m_transactionEq = m_messageHandler.CreateTransaction(MessageIdentifier.S02, message);
            if (CommunicationStateModel.Instance.IsCommunicating)
                m_messageHandler.SendMessage(m_transactionEq, 5000);
        }

        /// <summary>
        /// From EquipmentOffline this starts the AttemptOnline handshake, and between the two
        /// online states it switches to the requested one. In HostOffline or AttemptOnline it only
        /// records the flag. Example: RequestOnline(true) while OnlineLocal goes straight to
        /// OnlineRemote with no host exchange.
        /// </summary>
        public void RequestOnline(bool remote)
        {

            requestRemote = remote;
            if (ControlState == GemControlState.EquipmentOffline)
                TriggerTransition((int)GemControlState.AttemptOnline);
            else if (ControlState == GemControlState.OnlineLocal)
            {
                if (requestRemote)
                    TriggerTransition((int)GemControlState.OnlineRemote);
            }
            else if (ControlState == GemControlState.OnlineRemote)
            {
                if (!requestRemote)
                    TriggerTransition((int)GemControlState.OnlineLocal);
            }


        }

        public void RequestEqOffline()
        {
            // When the model is already EquipmentOffline nothing happens, so the changing event is
            // not raised for a transition that would not occur.
            if (this.ControlState != GemControlState.EquipmentOffline)
            {
                this.OnControlStateChangingEvent(new ControlStateEventArgs(GemControlState.EquipmentOffline));
                TriggerTransition((int)GemControlState.EquipmentOffline);
            }

        }

        /// <summary>
        /// Requests a change of the control state.
        /// </summary>
        public void ChangeControlState(GemControlState state)
        {
            // AttemptOnline and OnlineLocal both become a local online request. HostOffline cannot
            // be requested here; in this class it is entered only from S1F15, an S1F0 reply or the
            // configured default state.
            switch (state)
            {
                case GemControlState.AttemptOnline:
                case GemControlState.OnlineLocal:
                    RequestOnline(false);
                    break;
                case GemControlState.OnlineRemote:
                    RequestOnline(true);
                    break;
                case GemControlState.EquipmentOffline:
                    RequestEqOffline();
                    break;
                case GemControlState.HostOffline:
                    break;
            }
        }

        /// <summary>
        /// The settled states keep no substate: each raises the changed event once, guarded by
        /// FirstInvoke, and then calls EnableWait.
        /// </summary>
        protected void StateEqOffline(State state)
        {
            if (state.FirstInvoke)
            {
                OnControlStateChangedEvent(new ControlStateEventArgs(GemControlState.EquipmentOffline));
            }
            EnableWait();
        }
        protected void StateAttemptOnline(State state)
        {
            // Entering AttemptOnline always resets the handshake, so each attempt begins with a
            // new AreYouThere.
            if (state.FirstInvoke)
                subState = ControlStateModel.SubState.RequestOnline;

            switch (subState)
            {
                case ControlStateModel.SubState.RequestOnline:

                    // While not communicating, each pass sleeps 500 ms and stays in RequestOnline,
                    // so the attempt waits for communication instead of failing.
                    if (CommunicationStateModel.Instance.IsCommunicating)
                    {
                        Thread.Sleep(100);
                        // Set before the request, so a reply handled at once still finds GrantOnline.
                        subState = ControlStateModel.SubState.GrantOnline;
                        CommunicationStateModel.Instance.AreYouThere();
                    }
                    else
                        Thread.Sleep(500);
                    break;

                // EventOnline and AckOnline take one pass each. GrantOnline has no case, so a pass
                // in that substate only does the 1 ms sleep below until the reply handler moves it
                // on.
                case ControlStateModel.SubState.EventOnline:
                    subState = ControlStateModel.SubState.AckOnline;
                    break;

                case ControlStateModel.SubState.AckOnline:
                    if (requestRemote)
                        TriggerTransition((int)GemControlState.OnlineRemote);
                    else
                        TriggerTransition((int)GemControlState.OnlineLocal);
                    break;
            }
            Thread.Sleep(1);
        }

        protected void StateOnlineLocal(State state)
        {
            if (state.FirstInvoke)
            {
                OnControlStateChangedEvent(new ControlStateEventArgs(GemControlState.OnlineLocal));
            }
            EnableWait();
        }
        protected void StateOnlineRemote(State state)
        {
            if (state.FirstInvoke)
            {
                OnControlStateChangedEvent(new ControlStateEventArgs(GemControlState.OnlineRemote));
            }
            EnableWait();
        }

        protected void StateHostOffline(State state)
        {
            if (state.FirstInvoke)
            {
                OnControlStateChangedEvent(new ControlStateEventArgs(GemControlState.HostOffline));
            }
            EnableWait();
        }
        private void SendS6F11()
        {
        }

    }
}
