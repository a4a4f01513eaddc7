/*
 * Builds the SECS link (HSMS or SECS-I, chosen by the communication settings) and a message
 * handler, then registers the singleton GEM state models, the limits, terminal, carrier, object
 * and processing services, and the controller itself as consumers of message streams. Events from
 * those models and services are mostly re-raised here with the controller as sender, so an
 * application subscribes in one place. The controller answers a few stream 1 and 2 requests itself
 * in PostSecsMessage; it decides S2F15 and S2F41 partly through handlers of its own events. The
 * constructor needs a fixed order: equipment configuration first, then transfer, handler, wiring,
 * consumer registration, model enabling and optional start. The transferEnabled flag, guarded by
 * lock(this), is shared by EnableCommunication, DisableCommunication and Dispose so the transfer
 * is opened or closed once per change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.CarrierManagement;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Communication;
using Alraro.Talranix.SecsLib.Communication.Hsms;
using Alraro.Talranix.SecsLib.Communication.Secs1;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.Behavior;
using Alraro.Talranix.SecsLib.Gem.Behavior.Alarms;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.Behavior.Control;
using Alraro.Talranix.SecsLib.Gem.Behavior.Events;
using Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe;
using Alraro.Talranix.SecsLib.Gem.Behavior.Terminal;
using Alraro.Talranix.SecsLib.Gem.Behavior.TraceReports;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.ObjectServices;
using Alraro.Talranix.SecsLib.ProcessingManagement;
using Limits = Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring;

namespace Alraro.Talranix.SecsLib.Gem
{
    /// <summary>
    /// The GEM controller: joins the SECS transfer (HSMS or SECS-I, from the communication
    /// settings file), the message handler and the GEM state models, object, carrier and
    /// processing services into one object. It answers the stream 1 and 2 requests no state
    /// model handles (S1F1, S1F3, S2F13, S2F15, S2F17, S2F31, S2F41).
    /// The state models are singletons, so there is one controller per application domain; its
    /// role (host or equipment) is the IsHost application setting.
    /// </summary>
    public class GemController : MarshalByRefObject, IGemController, IMessageConsumer
    {
        /// <summary>
        /// Queue size handed to the processing management service.
        /// </summary>
        private const int MaxProcessJobs = 10;

        /// <summary>
        /// Used here only to record exceptions caught in PostSecsMessage and SetLocalTime.
        /// </summary>
        private readonly ILogger logger;
        private readonly CommunicationSettings commSettings;
        private readonly ISecsCommunication secsComm;
        /// <summary>
        /// Not readonly because SetMessageHandler can replace it; SendMessage, PostSecsMessage
        /// replies and Dispose all use whichever handler is current.
        /// </summary>
        private MessageHandler messageHandler;
        private readonly Limits.LimitsMonitoring limitsMonitoring;
        private readonly TerminalServices terminalServices;
        private readonly CarrierManagementService carrierManagement;
        private readonly ProcessingManagementService processingManagement;
        /// <summary>
        /// True from the transfer's EnableCommunication until its DisableCommunication; read and
        /// written only inside lock(this), so concurrent enable, disable or dispose calls reach the
        /// transfer at most once per change.
        /// </summary>
        private bool transferEnabled;

        /// <summary>
        /// Most events below are re-raised from a state model, the handler or limits monitoring by
        /// lambdas in the constructor; EquipmentConstantChangeEvent and RemoteCommandEvent are
        /// raised by the request handling further down.
        /// </summary>
        public event EventHandler<CommStateEventArgs> CommStateChangedEvent;
        public event EventHandler<ControlStateEventArgs> ControlStateChangedEvent;
        /// <summary>
        /// Raised once per constant during S2F15 handling; a handler that sets Reject makes the
        /// whole request fail with EAC 2.
        /// </summary>
        public event EventHandler<EquipmentConstantChangeEventArgs> EquipmentConstantChangeEvent;
        /// <summary>
        /// Raised during S2F41 handling after the command passed the configuration and control
        /// state checks; the handler's Result becomes the HCACK.
        /// </summary>
        public event EventHandler<RemoteCommandEventArgs> RemoteCommandEvent;
        public event EventHandler<ProcessRecipeEventArgs> ProcessRecipeEvent;
        [Obsolete]
        public event EventHandler<ProcessProgramsRequestEventArgs> ProcessProgramsRequestEvent;
        public event EventHandler<RecipeDataEventArgs> LoadRecipeDataEvent;
        public event EventHandler<RecipeDataAckEventArgs> SaveRecipeDataEvent;
        public event EventHandler<AlarmReportSendEventArgs> AlarmReportSendEvent;
        public event EventHandler<Limits.ZoneTransitionEventArgs> ZoneTransitionEvent;
        public event EventHandler<UnhandledMessageEventArgs> UnhandledMessageEvent;
        public event EventHandler<OnlineRequestEventArgs> OnlineRequestEvent;

        /// <summary>
        /// Reads the equipment configuration (EqConfigFile) and the communication settings
        /// (CommConfig), builds the transfer and registers every message consumer. When the
        /// settings say StartupEnabled, communication is enabled at once.
        /// </summary>
        public GemController()
        {
            logger = LogManager.GetInstance().CreateLogger("GemController");

            // Before any state model exists: the control state model starts in DefaultState.
            EquipmentConfiguration.Instance.ReadEqConfig();

            commSettings = new CommunicationSettings();
            // The settings file path comes from the CommConfig application setting; its CommType
            // picks the transfer class below.
            commSettings.Load(Settings.Default.CommConfig);
            if (commSettings.CommType == SecsCommType.Hsms)
                secsComm = new HsmsMessageTransfer(commSettings);
            else
                secsComm = new Secs1MessageTransfer(commSettings);
            // The remote side always has the opposite role: an equipment controller talks to a
            // host, a host controller to an equipment.
            secsComm.RemoteIsHost = !Settings.Default.IsHost;
            secsComm.ConnectEvent += secsComm_ConnectEvent;
            secsComm.DisconnectEvent += secsComm_DisconnectEvent;

            messageHandler = new MessageHandler(secsComm, ControlStateModel.Instance);
            // Re-raising with this as sender lets subscribers see the controller rather than the
            // handler.
            messageHandler.UnhandledMessage += (s, e) => UnhandledMessageEvent?.Invoke(this, e);

            CommunicationStateModel comm = CommunicationStateModel.Instance;
            // A host answers the equipment's S1F13; only the equipment initiates it.
            comm.DisableEqInitConnect = commSettings.DisableEqInitConnect || Settings.Default.IsHost;
            // The communication model asks for model name and software revision through this
            // event; they come from the equipment configuration read at the top of the
            // constructor.
            comm.EstablishCommunicationEvent += (s, e) =>
            {
                e.MDLN = EquipmentConfiguration.Instance.MDLN;
                e.SOFTREV = EquipmentConfiguration.Instance.SOFTREV;
            };
            comm.CommStateChangedEvent += (s, e) => CommStateChangedEvent?.Invoke(this, e);
            ControlStateModel.Instance.ControlStateChangedEvent += (s, e) => ControlStateChangedEvent?.Invoke(this, e);
            ControlStateModel.Instance.OnlineRequest += (s, e) => OnlineRequestEvent?.Invoke(this, e);
            AlarmStateModel.Instance.AlarmReportSendEvent += (s, e) => AlarmReportSendEvent?.Invoke(this, e);
            ProcessRecipeManagement.Instance.ProcessRecipeEvent += (s, e) => ProcessRecipeEvent?.Invoke(this, e);
            ProcessRecipeManagement.Instance.LoadRecipeDataEvent += (s, e) => LoadRecipeDataEvent?.Invoke(this, e);
            ProcessRecipeManagement.Instance.SaveRecipeDataEvent += (s, e) => SaveRecipeDataEvent?.Invoke(this, e);

            // These services are created after the singletons are wired but before registration,
            // which needs them.
            limitsMonitoring = new Limits.LimitsMonitoring();
            limitsMonitoring.ZoneTransitionEvent += (s, e) => ZoneTransitionEvent?.Invoke(this, e);
            terminalServices = new TerminalServices();
            carrierManagement = new CarrierManagementService();
            // E30 event style; MaxProcessJobs is the queue size.
            processingManagement = new ProcessingManagementService(EventStyle.E30, MaxProcessJobs);

            // Each registration pairs a consumer with one stream number, so a consumer serving
            // several streams is registered once per stream; stream 2, for example, goes to the
            // control state model, this controller, the event state model, trace management and
            // limits monitoring.
            messageHandler.RegisterMessageConsumer(comm, 1);
            messageHandler.RegisterMessageConsumer(ControlStateModel.Instance, 1);
            messageHandler.RegisterMessageConsumer(ControlStateModel.Instance, 2);
            messageHandler.RegisterMessageConsumer(this, 1);
            messageHandler.RegisterMessageConsumer(this, 2);
            messageHandler.RegisterMessageConsumer(EventStateModel.Instance, 2);
            messageHandler.RegisterMessageConsumer(EventStateModel.Instance, 6);
            messageHandler.RegisterMessageConsumer(TraceManagement.Instance, 2);
            messageHandler.RegisterMessageConsumer(TraceManagement.Instance, 6);
            messageHandler.RegisterMessageConsumer(limitsMonitoring, 2);
            messageHandler.RegisterMessageConsumer(carrierManagement, 3);
            messageHandler.RegisterMessageConsumer(AlarmStateModel.Instance, 5);
            messageHandler.RegisterMessageConsumer(ProcessRecipeManagement.Instance, 7);
            messageHandler.RegisterMessageConsumer(terminalServices, 10);
            messageHandler.RegisterMessageConsumer(OssObjectService.Instance, 14);
            messageHandler.RegisterMessageConsumer(processingManagement, 14);
            messageHandler.RegisterMessageConsumer(processingManagement, 16);

            // The two models are enabled only after every consumer is registered and before
            // communication may start at the end of the constructor.
            comm.EnableStateModel();
            ControlStateModel.Instance.EnableStateModel();

            // Without StartupEnabled the application must call EnableCommunication itself.
            if (commSettings.StartupEnabled)
                EnableCommunication();
        }

        #region Communication state
        /// <summary>
        /// Opens the link (connect or listen); S1F13 follows once the link is up.
        /// </summary>
        public void EnableCommunication()
        {
            // The lock makes the check and set of transferEnabled one step; a repeated call while
            // enabled skips the transfer.
            lock (this)
            {
                if (!transferEnabled)
                {
                    transferEnabled = true;
                    secsComm.EnableCommunication();
                }
            }
            // Outside the lock and not guarded by the flag, so the model is told on every call,
            // even when the link was already open.
            CommunicationStateModel.Instance.EnableCommunicationEq();
        }

        public void DisableCommunication()
        {
            // Unlike EnableCommunication, the model is switched off before the link closes.
            CommunicationStateModel.Instance.ConnectionEnabled = false;
            CommunicationStateModel.Instance.DisableCommunicationEq();
            lock (this)
            {
                if (transferEnabled)
                {
                    transferEnabled = false;
                    secsComm.DisableCommunication();
                }
            }
        }

        public bool IsCommunicating()
        {
            // Reports the model's state, not transferEnabled: the link can be enabled while the
            // model is not yet communicating.
            return CommunicationStateModel.Instance.IsCommunicating;
        }

        /// <summary>
        /// HSMS raises the connect event twice per connection; both only allow the S1F13.
        /// </summary>
        private void secsComm_ConnectEvent(object sender, EventArgs e)
        {
            // Set on each connect event and cleared by a disconnect, DisableCommunication or
            // Dispose.
            CommunicationStateModel.Instance.ConnectionEnabled = true;
        }

        /// <summary>
        /// A lost link ends communicating; the model then waits for the next connection. The
        /// transitions run on a pool thread: the model's thread may still be sending an S1F13.
        /// </summary>
        private void secsComm_DisconnectEvent(object sender, EventArgs e)
        {
            CommunicationStateModel comm = CommunicationStateModel.Instance;
            comm.ConnectionEnabled = false;
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Skipped when the model is Disabled, so a link lost after the application
                // switched communication off does not switch it back on; the check runs on the
                // pool thread and sees the state at that moment.
                if (comm.CommState != CommStates.Disabled)
                {
                    // Disable then enable sends the model back to its enabled, not communicating
                    // start.
                    comm.DisableCommunicationEq();
                    comm.EnableCommunicationEq();
                }
            });
        }

        public bool AreYouThere()
        {
            return CommunicationStateModel.Instance.AreYouThere();
        }
        #endregion

        #region Control state
        public void ChangeControlState(GemControlState state)
        {
            ControlStateModel.Instance.ChangeControlState(state);
        }

        public GemControlState GetControlState()
        {
            return ControlStateModel.Instance.ControlState;
        }

        public void SetHostTime()
        {
            ControlStateModel.Instance.SetHostTime();
        }
        #endregion

        #region Events, alarms, variables
        public bool RaiseEvent(uint event_id)
        {
            return EventStateModel.Instance.RaiseEvent(event_id);
        }

        public bool RaiseEvent(uint event_id, uint wait_msec)
        {
            return EventStateModel.Instance.RaiseEvent(event_id, wait_msec);
        }

        public void AlarmSet(uint id)
        {
            AlarmStateModel.Instance.SetAlarm(id);
        }

        public void AlarmClear(uint id)
        {
            AlarmStateModel.Instance.ClearAlarm(id);
        }

        public void SetVariable(uint vid, string value)
        {
            EquipmentConfiguration.Instance.SetVariable(vid, value);
        }

        public void SetVariable(uint vid, int idx, string value)
        {
            EquipmentConfiguration.Instance.SetVariable(vid, idx, value);
        }

        public void SetVariable(uint vid, Item val)
        {
            EquipmentConfiguration.Instance.SetVariable(vid, val);
        }

        public VariableItem GetVariable(uint vid)
        {
            return EquipmentConfiguration.Instance.GetVariable(vid);
        }
        #endregion

        #region Process programs
        public bool SendProcessProgram(string ppid)
        {
            return ProcessRecipeManagement.Instance.ProcessProgramSend(ppid);
        }

        public bool RequestProcessProgram(string ppid)
        {
            return ProcessRecipeManagement.Instance.ProcessProgramRequest(ppid);
        }

        public string[] GetRecipeNames()
        {
            // Copies the names into a new array.
            return ProcessRecipeManagement.Instance.GetRecipeNames().ToArray();
        }
        #endregion

        /// <summary>
        /// No licence is installed, so the controller runs as a demo.
        /// </summary>
        public bool IsDemoLicense()
        {
            // Always true; nothing else is checked.
            return true;
        }

        public ICarrierManagement CarrierManagement
        {
            get { return carrierManagement; }
        }

        public ProcessingManagement.ProcessJob.IProcessJobManagement ProcessingManagement
        {
            // This and ControlJobManagement return the same service object through two interfaces.
            get { return processingManagement; }
        }

        public ProcessingManagement.ControlJob.IControlJobManagement ControlJobManagement
        {
            get { return processingManagement; }
        }

        public List<TraceInstance> GetCurrentTraces()
        {
            return TraceManagement.Instance.GetCurrentTraces();
        }

        public List<Limits.LimitVariable> GetDefinedLimits()
        {
            return limitsMonitoring.GetDefinedLimits();
        }

        /// <summary>
        /// Sends a primary message (a host sends its requests this way) and returns the reply,
        /// or null when none came within timeout milliseconds.
        /// </summary>
        public Message SendMessage(Message primary, int timeout)
        {
            // The transaction carries the controller's own identifier, the same one GetIdentifier
            // reports.
            Transaction t = messageHandler.CreateTransaction(MessageIdentifier.GemController, primary);
            // The deadline is taken before sending, so the send and the wait share one budget:
            // with timeout 3000, a send that takes 1000 ms leaves about 2000 ms for the reply.
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            // A failed send returns null at once without waiting.
            if (!messageHandler.SendMessage(t, timeout))
                return null;
            // Polls every 10 ms until a reply arrives, the transaction fails or the deadline
            // passes; on failure or timeout t.Secondary is still null and is returned as such.
            while (t.Secondary == null && !t.IsFailed && DateTime.Now < end)
                Thread.Sleep(10);
            return t.Secondary;
        }

        #region IMessageConsumer
        public void SetMessageHandler(MessageHandler handler)
        {
            // Replaces the handler used for replies, SendMessage and Dispose.
            messageHandler = handler;
        }

        public MessageIdentifier GetIdentifier()
        {
            return MessageIdentifier.GemController;
        }

        public void PostSecsMessage(Transaction t)
        {
            try
            {
                // A closed transaction is one whose reply is already in; besides S2F18, any other
                // closed transaction is ignored.
                if (!t.IsOpen)
                {
                    // The host's answer to SetHostTime (S2F17).
                    if (t.Secondary != null && t.Secondary.IsMessage(2, 18))
                        SetLocalTime(((AsciiItem)t.Secondary.Item).Value);
                    return;
                }
                // Stays null for any primary not matched below, and then nothing is sent.
                Message reply = null;
                Message p = t.Primary;
                // The casts below expect typed message objects; a primary of another type throws,
                // is logged by the catch and gets no reply.
                if (p.IsMessage(1, 1))
                    reply = OnLineDataMessage.Create(EquipmentConfiguration.Instance.MDLN, EquipmentConfiguration.Instance.SOFTREV);
                else if (p.IsMessage(1, 3))
                    reply = SelectedEquipmentStatusDataMessage.Create((SelectedEquipmentStatusRequestMessage)p);
                else if (p.IsMessage(2, 13))
                    reply = EquipmentConstantDataMessage.Create(GetConstants((EquipmentConstantRequestMessage)p));
                else if (p.IsMessage(2, 15))
                    reply = NewEquipmentConstantAckMessage.Create(new BinaryItem(ChangeConstants((NewEquipmentConstantSendMessage)p)));
                else if (p.IsMessage(2, 17))
                    reply = DateTimeDataMessage.Create(new UInt1Item(TimeFormat()));
                else if (p.IsMessage(2, 31))
                    reply = DateTimeSetAckMessage.Create(new BinaryItem(SetLocalTime(((AsciiItem)p.Item).Value) ? (byte)0 : (byte)1));
                else if (p.IsMessage(2, 41))
                    reply = HostCommandAcknowledgeMessage.Create(new BinaryItem((byte)HostCommand((HostCommandSendMessage)p)));

                // The reply is added to the same transaction so it goes back as its secondary,
                // sent with a 5000 ms timeout.
                if (reply != null)
                {
                    t.AddSecondary(reply);
                    messageHandler.SendMessage(t, 5000);
                }
            }
            catch (Exception ex)
            {
                // Any exception in building or sending the reply is logged and swallowed, leaving
                // the primary unanswered.
                logger.Error(ex);
            }
        }
        #endregion

        #region Request handling
        /// <summary>
        /// S2F13: all constants for an empty request, else one entry per ECID (null if unknown).
        /// </summary>
        private IEnumerable<EquipmentConstant> GetConstants(EquipmentConstantRequestMessage m)
        {
            VariableItemCollection vars = EquipmentConfiguration.Instance.VariableCollection;
            // The all-constants case is taken only when the list holds a single null entry; a list
            // with no entries gives an empty result.
            List<INumericItem> ids = m.Ecid.ToList();
            if (ids.Count == 1 && ids[0] == null)
                return vars.GetAllEquipmentConstans();
            // Example: ECIDs 5 and 99 where 99 is not defined give two entries, the second null;
            // ToList runs the lookups now.
            return ids.Select(id => vars.GetEquipmentConstant((Item)id)).ToList();
        }

        /// <summary>
        /// S2F15: EAC 1 when a constant does not exist, 3 when a value has another format, 2 when
        /// a handler rejects the change; the constants change only when all are accepted.
        /// </summary>
        private byte ChangeConstants(NewEquipmentConstantSendMessage m)
        {
            VariableItemCollection vars = EquipmentConfiguration.Instance.VariableCollection;
            var changes = new List<KeyValuePair<EquipmentConstant, Item>>();
            // Checks run per constant in list order (exists, then format, then handler), and the
            // first failure decides the EAC.
            foreach (var ec in m.EquipmentConstant)
            {
                EquipmentConstant constant = vars.GetEquipmentConstant((Item)ec.Ecid);
                if (constant == null)
                    return 1;
                // The new value must have the same item format as the stored one, so a U2 value
                // for a U4 constant returns 3.
                if (constant.Value.TypeDescriptor != ec.Ecv.TypeDescriptor)
                    return 3;
                EquipmentConstantChangeEventArgs args = new EquipmentConstantChangeEventArgs(constant.VId, constant.Value, ec.Ecv);
                // The event fires before later constants are checked: with two constants where the
                // second is unknown, the handler sees the first, the method returns 1 and neither
                // is written.
                EquipmentConstantChangeEvent?.Invoke(this, args);
                if (args.Reject)
                    return 2;
                changes.Add(new KeyValuePair<EquipmentConstant, Item>(constant, ec.Ecv));
            }
            // Writes happen only after every constant passed, so a request is applied entirely or
            // not at all.
            foreach (var change in changes)
                vars.SetVariable(change.Key, change.Value);
            return 0;
        }

        /// <summary>
        /// S2F41: the command must be configured and allowed in the current control state
        /// (AllowedState Online allows both online states); the RemoteCommandEvent handler then
        /// gives the acknowledge.
        /// </summary>
        private HostCommandAcknowledge HostCommand(HostCommandSendMessage m)
        {
            RemoteCommand command;
            // Looked up by the string form of RCMD; an unknown name returns CommandDoesNotExist.
            if (!EquipmentConfiguration.Instance.CommandCollection.TryGetValue(m.Rcmd.ToString(), out command))
                return HostCommandAcknowledge.CommandDoesNotExist;

            GemControlState state = ControlStateModel.Instance.ControlState;
            // Example: AllowedState OnlineRemote while the state is OnlineLocal gives
            // CannotPerformNow; AllowedState Online accepts OnlineLocal or OnlineRemote.
            bool allowed = command.AllowedState == GemControlState.Online
                ? state == GemControlState.OnlineLocal || state == GemControlState.OnlineRemote
                : state == command.AllowedState;
            if (!allowed)
                return HostCommandAcknowledge.CannotPerformNow;

            RemoteCommandEventArgs args = new RemoteCommandEventArgs(m);
            RemoteCommandEvent?.Invoke(this, args);
            // With no subscriber, the acknowledge is whatever Result RemoteCommandEventArgs starts
            // with.
            return args.Result;
        }

        /// <summary>
        /// The TimeFormat equipment constant (0 = 12 digits, 1 = 16 digits); 1 while it holds no
        /// number (the placeholder reads "invalid").
        /// </summary>
        private byte TimeFormat()
        {
            VariableItem format = EquipmentConfiguration.Instance.VariableCollection.GetGemVariableItem(GemVariableItem.TimeFormat);
            byte value;
            // Examples: value "0" gives 0; a missing item, a text such as "invalid" or "300",
            // which does not fit a byte, all give 1.
            return format != null && byte.TryParse(format.Value.ToString(), out value) ? value : (byte)1;
        }

        /// <summary>
        /// Sets the system clock (Win32 SetLocalTime) from a SECS time string.
        /// </summary>
        private bool SetLocalTime(string time)
        {
            try
            {
                Converter.SYSTEMTIME st = new Converter.SYSTEMTIME();
                // A time string that does not parse throws here and is logged below.
                st.FromDateTime(Converter.StringToTime(time));
                // Returns the Win32 call's result, false when the system refused the change.
                return Converter.SetLocalTime(ref st);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Ends communication and stops the handler and the state models' threads. The
        /// communication state model goes first: its thread may still wait for an S1F13 that a
        /// never selected link did not send.
        /// </summary>
        public void Dispose()
        {
            // Cleared before the model is disposed, as in DisableCommunication.
            CommunicationStateModel.Instance.ConnectionEnabled = false;
            CommunicationStateModel.Instance.Dispose();
            // Same guard as DisableCommunication, so the transfer is closed once even if
            // DisableCommunication already ran.
            lock (this)
            {
                if (transferEnabled)
                {
                    transferEnabled = false;
                    secsComm.DisableCommunication();
                }
            }
            // The handler is stopped only after the link is closed, then the services, then the
            // remaining singleton models with the control state model last.
            messageHandler.Dispose();
            processingManagement.Dispose();
            carrierManagement.Dispose();
            limitsMonitoring.Dispose();
            TraceManagement.Instance.Dispose();
            AlarmStateModel.Instance.Dispose();
            EventStateModel.Instance.Dispose();
            ControlStateModel.Instance.Dispose();
        }
    }
}
