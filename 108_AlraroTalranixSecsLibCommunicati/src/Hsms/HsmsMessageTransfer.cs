/*
 * Carries SECS-II messages over an HSMS TCP session using two worker threads and callbacks from
 * the socket. The socket callback appends raw bytes to a shared buffer. The receive thread frames
 * those bytes into complete messages and queues them. The state machine thread connects or
 * listens, runs the select handshake, answers control messages, sends queued data messages and
 * checks T3 reply timers. Callers must call EnableCommunication first, may queue messages with
 * SendMessage only once the Connected callback has set comEnabled, and end with Dispose or
 * DisableCommunication. Most shared lists are guarded by the instance lock, and flags in
 * CurrentStateParameters hand work between the threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Alraro.Talranix.SecsLib.Communication.Hsms.Enums;
using Alraro.Talranix.SecsLib.Communication.Hsms.ControlMessages;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Logger;
using ControlMessageType = Alraro.Talranix.SecsLib.Communication.Hsms.Enums.STypes;
using MessageType = Alraro.Talranix.SecsLib.Communication.Hsms.Enums.STypes;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
    /// <summary>
    /// Public entry points, the state machine's send step and the receive thread all lock on this
    /// instance. The paired send queues and the open-transaction dictionary are therefore only
    /// changed while that lock is held. Monitor locks are reentrant, so an event handler running
    /// inside that lock can call SendMessage on the same thread without blocking.
    /// </summary>
    public class HsmsMessageTransfer : ISecsCommunication, IDisposable
    {
        #region Protected Data
        #region Parameter

        /// <summary>
        /// Holds the Parameterinformations of the com-channel.
        /// </summary>
        private HsmsProtocolParameters parameter;

        #endregion Parameter
        #region Logger
        /// <summary>
        /// Instance to the Logger, used to log SECS II messages.
        /// </summary>
        private Alraro.Logger.ILogger logSecsII;

        /// <summary>
        /// Instance to the Logger, used to log HSMS messages.
        /// </summary>
        private Alraro.Logger.ILogger logHsms;

        /// <summary>
        /// Instance to the Logger, used to log HSMS messages in binary form.
        /// </summary>
        private Alraro.Logger.ILogger logHsmsBin;
        #endregion Logger

        /// <summary>
        /// State machine thread.
        /// </summary>
        private Thread threadHsmsStateMachine;
        /// <summary>
        /// ReceiveThread
        /// </summary>
        private Thread threadReceive;

        /// <summary>
        /// Read once at the end of each ProcessHsms pass. InitThreads sets it to false before
        /// starting the thread, and Dispose sets it to true so the loop ends after its current
        /// pass.
        /// </summary>
        private bool bStopHsmsThread; // indicates if statemachine with loop should stop
        /// <summary>
        /// Read at the end of each ReceiveThread pass; a partly assembled message is simply
        /// abandoned when the loop ends.
        /// </summary>
        private bool bStopReceiveThread; // indicates if receive with loop should stop

        /// <summary>
        /// Socket used to communicate with partner entity
        /// </summary>
        private AsyncTcpSocket socket;

        /// <summary>
        /// Buffer for received bytes
        /// </summary>
        private List<byte> receivedBytes = new List<byte>();

        /// <summary>
        /// Object for a new HsmsMessage
        /// </summary>
        private NewHsmsMessage newHsmsMessage;

        /// <summary>
        /// List for received messages
        /// </summary>
        private List<NewHsmsMessage> newHsmsMessages = new List<NewHsmsMessage>();

        /// <summary>
        /// List for requests to send.
        /// </summary>
        private List<Transaction> currentSendTransactions = new List<Transaction>();

        /// <summary>
        /// List of messages to send: Corresponding to currentSendTransactions
        /// </summary>
        private List<HsmsDataMessage> currentHsmsDataMessages = new List<HsmsDataMessage>();

        /// <summary>
        /// Dictionary of open Transactins: 
        /// 
        ///   Search a primary message depending on the current secondary message.
        ///   The primaries are hold in here until a secondary message to arrive closes the transaction.
        ///   Then the primary is removed from the dictionary.
        ///   Key=SystemBytes
        /// </summary>
        private Dictionary<uint, Transaction> openTransaction = new Dictionary<uint, Transaction>();

        /// <summary>
        /// Dictionary of HsmsTransactions: 
        /// 
        ///   The system bytes of a HsmsDataMessage with set WBit are hold in here until a response to arrive within
        ///   the T3-Reply-Timer.
        ///   Then the systembytes are removed from the dictionary.
        ///   Key=SystemBytes
        /// </summary>
        private Dictionary<int, HsmsTransaction> hsmsTransactions = new Dictionary<int, HsmsTransaction>();

        /// <summary>
        /// TransactionId
        /// </summary>
        private uint transactionId = 1;

        #region Connection/State machine Infos

        /// <summary>
        /// Holds the current state of the main state machine
        /// </summary>
        private STATE_MAIN currentStateMain;

        /// <summary>
        /// Holds the current state of the receive state machine
        /// </summary>
        private STATE_RECEIVE currentStateReceive;

        /// <summary>
        /// In the constructor, the T3 (T3.ReplyTimeout), T5 (T5.SeparateTimeout), T6 (T6.ControlTransactionTimeout), 
        /// T7 (T7.NotSelectedTimeout) and T8 (T8.NetworkIntercharacterTimeout) are initialized.
        /// </summary>
        private Timers Timers
        {
            get;
            set;
        }

        /// <summary>
        /// Current state of the hsms state machine.
        /// </summary>
        private CurrentStateParameters CurrentStateParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Flags indicating if entity is host (false)
        /// </summary>
        public bool RemoteIsHost
        {
            get;
            set;
        }

        /// <summary>
        /// LocalFlags indicating if entity ignore DeviceID
        /// </summary>
        public bool IgnoreDeviceID
        {
            // When false, MessageReceived compares each received data message's SessionID with
            // DeviceID and answers a mismatch with an UnrecognizedDeviceId reply instead of
            // raising MessageReceivedEvent.
            get;
            set;
        }
        #endregion Connection/State machine Infos

        /// <summary>
        /// Holds the DeviceID of the HSMS/Secs Entity.
        /// </summary>
        private ushort deviceId;

        /// <summary>
        ///  indicates if communication with client is enabled
        /// </summary>
        private bool comEnabled = false;

        #endregion

        #region Properties

        /// <summary>
        /// Fixed by the constructor and used as the session id of every outgoing data message and
        /// as the value incoming SessionIDs are checked against.
        /// </summary>
        public ushort DeviceID 
        {
            get
            {
                return deviceId;
            }
        }

        /// <summary>
        /// Setting or getting the Parameter-object of the ISecsCommunication-Interface
        /// </summary>
        public IProtocolParameters Parameters 
        {
            set
            {
                // An explicit reference cast throws InvalidCastException when the value is not an
                // HsmsProtocolParameters; a null value passes and is stored.
                parameter = (HsmsProtocolParameters)value;
            }
            get
            {
                return parameter;
            }
        }

        /// <summary>
        /// Getting the HsmsParameter-Object
        /// </summary>
        public HsmsProtocolParameters HsmsProtocolParameters 
        {
            get
            {
                return parameter;
            }
        }

        #endregion

        #region Constructur/Destructor

        /// <summary>
        /// Constructor for the Communications Module
        /// </summary>
        /// <param name="commSettings">
        /// Parameter object for establishing the communication.
        /// </param>
        public HsmsMessageTransfer(CommunicationSettings commSettings)
        {
            // The timeouts below are read from commSettings.HsmsParam once, here. The T3 reply
            // timeout is not copied: SendMessage reads parameter.ReplyTo each time it starts a
            // reply timer, so replacing Parameters later changes T3 but not the other timers.
            parameter = commSettings.HsmsParam;
            // If the setting holds a wider integer, the cast keeps its low 16 bits in the default
            // unchecked context, so for example 65537 becomes 1.
            deviceId = (ushort)commSettings.DeviceID;

            // Logger-Initialisation
            logHsms = LogManager.GetInstance().CreateLogger("HSMS");
            logHsmsBin = LogManager.GetInstance().CreateLogger("HSMS-BIN");
            logSecsII = LogManager.GetInstance().CreateLogger("HSMS:SECS-II");


            // T5, T7, T6 and T8 share this one object, so only one timer of each kind runs at a
            // time; T3 timers are kept per transaction in hsmsTransactions instead.
            Timers = new Timers();
            Timers.SeperationsTimeout = commSettings.HsmsParam.SeperationsTo;
            Timers.NotSelectedTimeout = commSettings.HsmsParam.NotSelectedTo;
            Timers.ControlTimeout = commSettings.HsmsParam.ControlTo;
            Timers.InterCharacterTimeout = commSettings.HsmsParam.InterChrTo;

            // Carries the flags the threads use to hand off work: ConnectRequest, ListenerStarted,
            // SendRequest, MessageReceived, LinkTestReq, TerminateConnection and the T8 exceeded
            // flag.
            CurrentStateParameters = new CurrentStateParameters();
        }
        #endregion

        #region ISecsExchanger

        /// <summary>
        /// Stops threads, sends a seperate request to partner entity and closes socket.
        /// </summary>
        public void Dispose()
        {
            // Dispose must follow EnableCommunication, because the socket and both threads are
            // created there and are used here without null checks. Setting the stop flags first
            // lets both loops end on their own; the Separate.req goes out before the joins while
            // the socket is still open.
            bStopReceiveThread = true;       
            bStopHsmsThread = true;
            
            // send seperate request
            SendSeperateRequest();

            // Join returns after at most 10 s for the receive thread and 1 s for the state machine
            // thread; Abort is called whether or not the thread has already ended.
            threadReceive.Join(10000);
            threadReceive.Abort();
            threadHsmsStateMachine.Join(1000);
            threadHsmsStateMachine.Abort();

            // After this, connection errors no longer reset the state machine to NOT_CONNECTED
            // with a T5 wait. The ReceivedData, RemoteClosed and Connected handlers stay attached.
            socket.ConnectionErrorEvent -= new EventHandler(socket_ConnectionErrorEvent);

            Thread.Sleep(100);

            socket.Close();
        }

        #region Events

        /// <summary>
        /// Event fired if a reply timout is exceeded.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageReplyTimeoutEvent;
        /// <summary>
        /// Raised on the state machine thread after a T3 timer expires. The transaction has already
        /// been removed from the open transactions, so a late reply to it is discarded.
        /// </summary>
        protected virtual void OnMessageReplyTimeoutEvent(MessageEventArgs e)
        {
            if (MessageReplyTimeoutEvent != null)
            {
                MessageReplyTimeoutEvent(this, e);
            }
        }


        /// <summary>
        /// Event fired if a new massage was received
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageReceivedEvent;

        /// <summary>
        /// Raised on the state machine thread from MessageReceived. It carries a new transaction
        /// for an incoming primary, or the original transaction with the reply attached as its
        /// secondary. An exception thrown by a handler is caught there and reported as
        /// MessageErrorEvent.
        /// </summary>
        protected virtual void OnMessageReceivedEvent(MessageEventArgs e)
        {
            if (MessageReceivedEvent != null)
            {
                MessageReceivedEvent(this, e);
            }
        }

        /// <summary>
        /// Event fired if a message is send.
        /// </summary>
        public event EventHandler<MessageEventArgs> SendMessageCompleteEvent;

        /// <summary>
        /// Raised on the state machine thread while the instance lock is held, after a successful
        /// socket write. A handler may queue the next message, but a slow handler delays every
        /// other state machine step.
        /// </summary>
        protected virtual void OnSendMessageCompleteEvent(MessageEventArgs e)
        {
            if (SendMessageCompleteEvent != null)
            {
                SendMessageCompleteEvent(this, e);
            }
        }

        /// <summary>
        /// Event fired if the recieve thread has disconnect the remote client.
        /// </summary>
        public event EventHandler DisconnectEvent;
        /// <summary>
        /// Raised from the socket's RemoteClosed callback before the state is reset to
        /// NOT_CONNECTED.
        /// </summary>
        protected virtual void OnDisconnectEvent(EventArgs e)
        {
            if (DisconnectEvent != null)
            {
                DisconnectEvent(this, e);
            }
        }

        /// <summary>
        /// Event fired if the recieve thread has connected to the remote client.
        /// </summary>
        public event EventHandler ConnectEvent;
        /// <summary>
        /// Raised from the socket's Connected callback, after comEnabled has been set to true.
        /// </summary>
        protected virtual void OnConnectEvent(EventArgs e)
        {
            if (ConnectEvent != null)
            {
                ConnectEvent(this, e);
            }
        }

        /// <summary>
        /// Event fired whenever a corrupted message has received.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageErrorEvent;
        /// <summary>
        /// Raised when a received data message fails to parse or processing it throws. The
        /// transaction carries the received header so handlers can identify the message.
        /// </summary>
        protected virtual void OnMessageErrorEvent(MessageEventArgs e)
        {
            if (MessageErrorEvent != null)
            {
                MessageErrorEvent(this, e);
            }
        }

        #endregion Events

        /// <summary>
        /// This method is used for sending Messages through HSMS.
        /// The message is queued and sent by the state machine.
        /// </summary>
        /// <param name="transaction"></param>
        public void SendMessage(Transaction transaction)
        {
            // comEnabled becomes true in the Connected callback and false in RemoteClosed. A
            // connected but not yet selected session therefore accepts the message, and it waits
            // in the queue until the state machine reaches SELECTED.
            if (!comEnabled)
                throw new SecsLibException("Send failed, communucation is not enabled");

            // The same lock covers the two send queues, so element i of currentHsmsDataMessages is
            // always the wire form of currentSendTransactions[i]; the private SendMessage dequeues
            // both together.
            lock (this)
            {
                // The message is built before any check below. If a step below throws, the data
                // message stays queued without its matching transaction.
                HsmsDataMessage hsmsDataMessage = new HsmsDataMessage(transaction, deviceId);

                // add hsmsDataMessage to list of hsmsDataMessages
                currentHsmsDataMessages.Add(hsmsDataMessage);
                
                // An open transaction is one whose primary goes out now and whose reply is still
                // to come. Otherwise this call sends the secondary of a transaction created from a
                // received primary.
                if (transaction.IsOpen) // If a primary message must be send.
                {
                    // openTransaction is keyed by TransactionId but looked up in MessageReceived
                    // by the reply's SystemBytes, so matching a reply relies on the sent header
                    // carrying the transaction id as its system bytes. Dictionary.Add throws
                    // ArgumentException if that id is still open.
                    logSecsII.Info("Send (0x" + transaction.TransactionId.TransactionId.ToString("x8") + ")-> "
                            + transaction.Primary.ToString());

                    // add to open transaction dictionary
                    openTransaction.Add(transaction.TransactionId.TransactionId, transaction);

                    
                    // attach message header to transaction
                    transaction.AttachMessageHeader(hsmsDataMessage.MessageHeader);

                    // log on raw data
                    logHsmsBin.Info(
                        string.Format("Send S{0},F{1} (0x{2:x8})\r\n{3}\r\n",
                        transaction.Primary.Stream, 
                        transaction.Primary.Function, 
                        transaction.TransactionId.TransactionId, 
                        hsmsDataMessage.ToBinString()));
                }
                else
                {
                    // Replies are not recorded in openTransaction; they reuse the system bytes of
                    // the received primary, which MessageReceived wrapped in a TransactionItem.
                    logSecsII.Info("Send (0x" + transaction.TransactionId.TransactionId.ToString("x8") + ")-> "
                                        + transaction.Secondary.ToString());

                    // log on raw data
                    logHsmsBin.Info(
                        string.Format("Send S{0},F{1} (0x{2:x8})\r\n{3}\r\n", 
                        transaction.Secondary.Stream, 
                        transaction.Secondary.Function, 
                        transaction.TransactionId.TransactionId, 
                        hsmsDataMessage.ToBinString()));
                }

                // add Transaction the the currentSendTransactions list
                currentSendTransactions.Add(transaction);

                // Triggers the state machine to send the message
                CurrentStateParameters.SendRequest = true;

            }
        }

        /// <summary>
        /// This function create a TransactionItem and returns it.
        /// </summary>
        /// <returns></returns>
        public TransactionItem CreateTransactionItem()
        {
            // Post-increment: the first call returns an item with id 1 and leaves the counter at
            // 2. The uint counter wraps from 4294967295 to 0 in an unchecked context. Select,
            // Linktest and Separate requests draw their system bytes from the same counter as data
            // transactions.
            lock (this)
            {
                return new TransactionItem(transactionId++);
            }
        }

        /// <summary>
        /// Disables the current communication process.
        /// </summary>
        /// Calls Dispose()
        /// <seealso cref="Dispose()"/>
        public void DisableCommunication()
        {
            // After this, both threads have ended and the socket is closed. A later
            // EnableCommunication builds a new socket and new threads.
            this.Dispose();
        }

        /// <summary>
        /// Enables the current communication process.
        /// </summary>
        public void EnableCommunication()
        {
            // Every call creates a new socket. The handlers are attached before the threads start,
            // so the first pass of the state machine already sees them.
            socket = new AsyncTcpSocket(logHsms);
            socket.ReceivedData += new AsyncTcpSocket.ReceivedDataEventHandler(DataReceived);
            socket.RemoteClosed += new AsyncTcpSocket.ClosedEventHandler(RemoteClosed);
            socket.Connected += new AsyncTcpSocket.ConnectedEventHandler(Connected);
            socket.ConnectionErrorEvent += new EventHandler(socket_ConnectionErrorEvent);
            
            // Only active mode acts on ConnectRequest. The flag is never cleared here, so each
            // return to NOT_CONNECTED leads to a new connect attempt after T5.
            CurrentStateParameters.ConnectRequest = true;
            
            InitThreads();
        }


        /// <summary>
        /// Returns the boolean state of the ComEnabled variable.
        /// </summary>
        /// <returns>True, if communication is enabled</returns>
        public bool IsConnectionEnabled()
        {
            return this.comEnabled;
        }

        #endregion ISecsExchanger

        #region HSMS

        /// <summary>
        /// Returns a string representing the Connection
        /// </summary>
        /// <returns></returns>
        public string ConnectionString()
        {
            // Builds "ip:port" from the remote settings, even in passive mode where the socket
            // listens on LocalPort.
            return this.HsmsProtocolParameters.RemoteIp + ":" + this.HsmsProtocolParameters.RemotePort;        
        }

        /// <summary>
        /// HSMS state machine (5.2 Session State Model; Fig. 9)
        /// </summary>
        private void ProcessHsms()
        {
            // One state step per pass. WAIT_FOR_CLIENT has no case, so the loop idles until the
            // Connected callback sets CONNECTED or socket_ConnectionErrorEvent sets NOT_CONNECTED.
            // Every break inside a case leaves only the switch, never the do loop; the loop ends
            // only through bStopHsmsThread.
            do
            {
                switch (this.currentStateMain)
                {
                    #region NOT_CONNECTED
                    case STATE_MAIN.NOT_CONNECTED:
                        // Passive mode ignores ConnectRequest. ListenerStarted stops StartListen
                        // from being repeated on every pass, and the state only leaves
                        // NOT_CONNECTED when the Connected callback sets CONNECTED.
                        if (parameter.ConnectMd == ConnectMode.PASSIVE)
                        {
                            if (!CurrentStateParameters.ListenerStarted)
                            {
                                CurrentStateParameters.ListenerStarted = true;
                                logHsms.Debug(string.Format("STATE_MAIN.NOT_CONNECTED: Start socket listener on port {0}", parameter.LocalPort));

                                try
                                {
                                    socket.StartListen(parameter.LocalPort);
                                }

                                // NOTE: 
                                //  This is just a workarround: 
                                //  at the moment an exception is thrown if an socket can't be bound, 
                                //  because another on is already bound there!
                                catch
                                {
                                    // Clearing the flag after 2 s makes the next pass try to bind
                                    // again, so a port held by another socket is retried about
                                    // every two seconds.
                                    Thread.Sleep(2000);
                                    CurrentStateParameters.ListenerStarted = false;
                                }
                            }
                        }
                        else if (CurrentStateParameters.ConnectRequest)
                        {
                            // The first attempt connects at once because no T5 timer is set yet.
                            // After a connection error or a failed select, T5 must expire before
                            // the next attempt.
                            if (!Timers.IsSeperationTimerSet || Timers.SeperationTimereExceeded)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_CONNECTED: Connect to server");

                                // ConnectToServer throws SecsLibCommException if the socket
                                // already reports a connection. Nothing here catches that
                                // exception, so it would leave ProcessHsms.
                                ConnectToServer();

                                // The connect is asynchronous. This state has no case of its own
                                // and only changes when a socket callback reports success or an
                                // error.
                                currentStateMain = STATE_MAIN.WAIT_FOR_CLIENT;
                            }
                        }
                        break;
                    #endregion NOT_CONNECTED
                    #region CONNECTED
                    case STATE_MAIN.CONNECTED:
                        // CONNECTED lasts a single pass. Each mode starts the timer that limits
                        // how long NOT_SELECTED may last: T6 for the reply to the Select.req sent
                        // here, T7 for the partner's Select.req.
                        if (parameter.ConnectMd == ConnectMode.ACTIVE)
                        {
                            logHsms.Debug("STATE_MAIN.CONNECTED: Send Select Request");
                            SelectReq selectRequest = new SelectReq(CreateTransactionItem().TransactionId);

                            // Kept so NOT_SELECTED can check that the Select.rsp carries the same
                            // system bytes and session id as this request.
                            CurrentStateParameters.CurrentRequestMessage = selectRequest;
                            Send(selectRequest.ToArray());
                            Timers.SetControlTransactionTimer();
                        }
                        else
                        {
                            logHsms.Debug("STATE_MAIN.CONNECTED: Start \"NotSelected\" -Timer");
                            Timers.SetNotSelectedTimer();
                        }

                        // Both modes continue in NOT_SELECTED.
                        currentStateMain = STATE_MAIN.NOT_SELECTED;
                        break;
                    #endregion CONNECTED
                    #region NOT_SELECTED
                    case STATE_MAIN.NOT_SELECTED:
                        if (parameter.ConnectMd == ConnectMode.ACTIVE)
                        {
                            // The checks run in order and the first failing one drops through to
                            // the disconnect at the end of this branch. T6 expiry is checked
                            // first, so a missing reply ends the connection even when nothing was
                            // received.
                            if (Timers.ControlTransactionTimereExceeded)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): T6 (Control Transaction Timer) timer overflow");
                            }
                            else if (!this.CurrentStateParameters.MessageReceived || this.newHsmsMessages.Count == 0)
                            {
                                // Nothing has arrived yet: leave the switch and check again on the
                                // next pass.
                                break;
                            }
                            else if (newHsmsMessages[0].MessageLength != 10)
                            {
                                // A message length of 10 is just the header, which is all a
                                // Select.rsp carries.
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): MessageLength of Select respone is != 10");
                            }
                            else if (newHsmsMessages[0].SType != (byte)ControlMessageType.SELECT_RSP)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): STYPE != Select.Rsp");
                            }
                            else if (newHsmsMessages[0].Function != 0)
                            {
                                // The code reads the select status from the Function byte of the
                                // header; any value but 0 counts as refused.
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): Select Status !=0");
                            }
                            else if (CurrentStateParameters.CurrentRequestMessage.SystemBytes != newHsmsMessages[0].SystemBytes)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): Invalid System Bytes");
                            }
                            else if (CurrentStateParameters.CurrentRequestMessage.SessionID != newHsmsMessages[0].SessionID)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): Invalid SessionId");
                            }
                            else if (CurrentStateParameters.NetworkInterCharacterTimereExceeded)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): T8 Network InterCharacter Timeer exceeded");
                                CurrentStateParameters.NetworkInterCharacterTimereExceeded = false;
                            }
                            else
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): Select Respone with select status = 0 received");
                                
                                // Lock on the list itself, the same lock the receive thread takes
                                // when it appends a message.
                                lock (this.newHsmsMessages)
                                {
                                    newHsmsMessages.RemoveAt(0);                                                
                                }

                                if (newHsmsMessages.Count == 0)
                                {
                                    this.CurrentStateParameters.MessageReceived = false;
                                }

                                // The T6 timer is left running, but SELECTED only acts on T6 while
                                // a linktest is outstanding.
                                currentStateMain = STATE_MAIN.SELECTED;
                                break;
                            }

                            // Shared failure path: drop the offending message, if any, then close
                            // the socket and return to NOT_CONNECTED.
                            if (this.CurrentStateParameters.MessageReceived)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Active Mode): Invalid message received");

                                lock (this.newHsmsMessages)
                                {
                                    newHsmsMessages.RemoveAt(0);
                                }

                                if (newHsmsMessages.Count == 0)
                                {
                                    this.CurrentStateParameters.MessageReceived = false;
                                }
                            }

                            Timers.CancelControlTransactionTimer();
                            socket.Close();
                            // Starting T5 spaces reconnect attempts: NOT_CONNECTED will not
                            // connect again until it expires.
                            Timers.SetSeperationTimer();
                            currentStateMain = STATE_MAIN.NOT_CONNECTED;

                        }
                        else
                        {
                            // Passive mode has the same chain of checks, with T7 in place of T6
                            // and no comparison of system bytes or session id.
                            if (Timers.NotSelectedTimereExceeded)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Passive Mode): T7 timer overflow");
                            }
                            else if (!this.CurrentStateParameters.MessageReceived)
                            {
                                break;
                            }
                            else if (newHsmsMessages[0].MessageLength != 10)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Passive Mode): MessageLength of Select respone is != 10");
                            }
                            else if (newHsmsMessages[0].SType != (byte)ControlMessageType.SELECT_REQ)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Passive Mode): STYPE != Select.Req");
                            }
                            else if (newHsmsMessages[0].Function != 0)
                            {
                                logHsms.Debug("SSTATE_MAIN.NOT_SELECTED (Passive Mode): Select Status !=0");
                            }
                            else if (CurrentStateParameters.NetworkInterCharacterTimereExceeded)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Passive Mode): T8 Network InterCharacter Timeer exceeded");
                                CurrentStateParameters.NetworkInterCharacterTimereExceeded = false;
                            }
                            else
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Passive Mode): Send Select Responce with a select status of 0");
                                this.logHsmsBin.Debug("Recv Select.req: \r\n" + this.newHsmsMessages[0].ToBinString() + "\r\n");
                                // The reply is built from the received request with select status
                                // 0, which accepts the session.
                                SelectRsp selectAnswer = new SelectRsp(newHsmsMessages[0], 0);
                                this.logHsmsBin.Debug("Send Select.rsp: \r\n" + selectAnswer.ToBinString() + "\r\n");
                                Send(selectAnswer.ToArray());

                                currentStateMain = STATE_MAIN.SELECTED;

                                lock (this.newHsmsMessages)
                                {
                                    this.newHsmsMessages.RemoveAt(0);
                                }

                                if (newHsmsMessages.Count == 0)
                                {
                                    this.CurrentStateParameters.MessageReceived = false;
                                }

                                break;
                            }

                            if (this.CurrentStateParameters.MessageReceived)
                            {
                                logHsms.Debug("STATE_MAIN.NOT_SELECTED (Passive Mode): Invalid message received");

                                lock (this.newHsmsMessages)
                                {
                                    newHsmsMessages.RemoveAt(0);
                                }

                                if (newHsmsMessages.Count == 0)
                                {
                                    this.CurrentStateParameters.MessageReceived = false;
                                }
                            }
                            
                            // No T5 is started on this path, so NOT_CONNECTED acts on its next
                            // pass.
                            Timers.CancelControlTransactionTimer();
                            socket.Close();
                            currentStateMain = STATE_MAIN.NOT_CONNECTED;
                        }
                        break;
                    #endregion NOT_SELECTED
                    #region SELECTED
                    case STATE_MAIN.SELECTED:

                        // When set, the session is ended with a Separate.req and the socket
                        // closed. The flag is cleared so the next NOT_CONNECTED pass does not
                        // repeat it.
                        if (CurrentStateParameters.TerminateConnection)
                        {
                            logHsms.Debug("STATE_MAIN.SELECTED: Terminate Connection");
                            this.SendSeperateRequest();
                            socket.Close();
                            this.currentStateMain = STATE_MAIN.NOT_CONNECTED;
                            CurrentStateParameters.TerminateConnection = false;
                            break;
                        }

                        // T6 only counts while a linktest is outstanding. An unanswered
                        // Linktest.req is resent and T6 restarted, and LinkTestReq stays true,
                        // which holds back data sends until a Linktest.rsp arrives.
                        if (Timers.ControlTransactionTimereExceeded && CurrentStateParameters.LinkTestReq)
                        {
                            logHsms.Debug("STATE_MAIN.SELECTED: Control Transaction Timer T6 timer overflow");

                            LinktestReq linktestReply = new LinktestReq(CreateTransactionItem().TransactionId);

                            this.logHsmsBin.Debug("Send Linktest.req: \r\n" + linktestReply.ToBinString() + "\r\n");

                            Send(linktestReply.ToArray());

                            // Data goes out only when a send is pending, no linktest is
                            // outstanding and the receive queue is empty, so received messages are
                            // handled before queued sends.
                            Timers.SetControlTransactionTimer();
                        }
                        else if (CurrentStateParameters.SendRequest && !CurrentStateParameters.LinkTestReq && !CurrentStateParameters.MessageReceived)
                        {
                            //Send message

                            if (currentSendTransactions.Count > 0 && currentSendTransactions[0].Secondary != null)
                            {
                                // Only a queue head that already holds a secondary is written at
                                // once. A head without one, such as a new primary, first triggers
                                // a Linktest.req, and the LINKTEST_RSP case then sends it. With an
                                // empty queue the same path runs, and SendMessage later just
                                // clears SendRequest.
                                SendMessage();
                            }
                            else
                            {
                                logHsms.Debug("STATE_MAIN.SELECTED: Send Linktest Request");

                                // send LinktestRequest
                                CurrentStateParameters.LinkTestReq = true;
                                // Each linktest uses up one value of the shared transaction
                                // counter.
                                LinktestReq linktestReply = new LinktestReq(CreateTransactionItem().TransactionId);

                                this.logHsmsBin.Debug("Send Linktest.req: \r\n" + linktestReply.ToBinString() + "\r\n");

                                Send(linktestReply.ToArray());

                                Timers.SetControlTransactionTimer();
                            }
                        }

                        // T3 is checked on every SELECTED pass. When any reply timer has expired,
                        // the else branch below is skipped, and received messages wait for a later
                        // pass.
                        int[] timerExceededTransactions = ReplyTimereExceeded();
                        if (timerExceededTransactions != null)
                        {
                            foreach (int pTransactionId in timerExceededTransactions)
                            {
                                logHsms.Debug("STATE_MAIN.SELECTED: T3 Reply Timer exceeded");

                                // remove timer
                                this.hsmsTransactions.Remove(pTransactionId);

                                Transaction timedOut;
                                lock (this)
                                {
                                    // hsmsTransactions is keyed by int and openTransaction by
                                    // uint. Both casts are unchecked, so system bytes 0x80000001
                                    // become the int -2147483647 and convert back to 0x80000001.
                                    if (this.openTransaction.TryGetValue((uint)pTransactionId, out timedOut))
                                    {
                                        openTransaction.Remove((uint)pTransactionId);
                                    }
                                }
                                // A null value means no open transaction had those system bytes,
                                // for example a reply already matched, so no event is raised.
                                if (timedOut != null)
                                {
                                    OnMessageReplyTimeoutEvent(new MessageEventArgs(timedOut));
                                }
                            }
                        }
                        else if (this.CurrentStateParameters.MessageReceived)
                        {
                            // A short header is only logged; the message is still dispatched by
                            // its SType below.
                            if (newHsmsMessages[0].CountMessageHeader < 10)
                            {
                                logHsms.Debug("STATE_MAIN.SELECTED: MessageLength of control message is < 10");
                                logHsms.Info("Invalid message received");
                            }

                            // Each case reads the head of the queue. The head is removed after the
                            // switch whatever its type, including unknown types.
                            switch (newHsmsMessages[0].SType)
                            {
                                case (byte)MessageType.DATA:
                                    logHsms.Debug("Message Received: Data Message received");
                                    MessageReceived();
                                    break;
                                case (byte)ControlMessageType.SELECT_REQ:
                                    logHsms.Debug("Message Received: Select Request");
                                    logHsms.Debug("Send Select Response with select status = Already Active");

                                    this.logHsmsBin.Debug("Recv Select.req: \r\n" + newHsmsMessages[0].ToBinString() + "\r\n");

                                    // A Select.req arriving while already selected is answered
                                    // with status ALREADY_ACTIVE, and the state stays SELECTED.
                                    HsmsControlMessage selectAnswer = new SelectRsp(newHsmsMessages[0], (ushort)SelectStatus.ALREADY_ACTIVE);

                                    this.logHsmsBin.Debug("Send Select.rsp: \r\n" + selectAnswer.ToBinString() + "\r\n");

                                    Send(selectAnswer.ToArray());
                                    break;
                                case (byte)ControlMessageType.SELECT_RSP:
                                    logHsms.Debug("Message Received: Select Response");
                                    this.logHsmsBin.Debug("Recv Select.rsp: \r\n" + newHsmsMessages[0].ToBinString() + "\r\n");
                                    // A Select.rsp arriving in SELECTED is only logged and
                                    // dropped.
                                    break;
                                case (byte)ControlMessageType.LINKTEST_REQ:
                                    logHsms.Debug("Message Received: Linktest Request");

                                    this.logHsmsBin.Debug("Recv Linktest.req: \r\n" + newHsmsMessages[0].ToBinString() + "\r\n");

                                    logHsms.Debug("Send Linktest Response");
                                    HsmsControlMessage linkTestAnswer = new LinktestRsp(newHsmsMessages[0]);

                                    this.logHsmsBin.Debug("Send Linktest.rsp: \r\n" + linkTestAnswer.ToBinString() + "\r\n");

                                    Send(linkTestAnswer.ToArray());

                                    // A pending send goes out right away here through SendMessage,
                                    // whether its head holds a secondary or not.
                                    if (CurrentStateParameters.SendRequest) { SendMessage(); }
                                    break;
                                case (byte)ControlMessageType.LINKTEST_RSP:
                                    logHsms.Debug("Message Received: Linktest response");
                                    this.logHsmsBin.Debug("Recv Linktest.rsp: \r\n" + newHsmsMessages[0].ToBinString() + "\r\n");
                                    // Clearing the flag re-enables the normal send branch and
                                    // makes the T6 check inert. The queued message that triggered
                                    // the linktest is sent right after.
                                    CurrentStateParameters.LinkTestReq = false;
                                    if (CurrentStateParameters.SendRequest) { SendMessage(); }
                                    break;
                                case (byte)ControlMessageType.SEPERATE_REQ:
                                    // On Separate.req the socket is closed and T6 cancelled;
                                    // currentStateMain is not changed in this case.
                                    socket.Close();
                                    Timers.CancelControlTransactionTimer();
                                    logHsms.Debug("Message Received: Seperate Request");
                                    this.logHsmsBin.Debug("Recv Seperate.req: \r\n" + newHsmsMessages[0].ToBinString() + "\r\n");
                                    break;
                                default:
                                    logHsms.Debug(string.Format("Message Received: Session Type Error {0}", newHsmsMessages[0].SType));
                                    break;
                            }

                            lock (this.newHsmsMessages)
                            {
                                // Removing the head after every dispatch is what moves the queue
                                // forward. MessageReceived clears only when the queue is empty, so
                                // a burst of messages is handled one per pass.
                                newHsmsMessages.RemoveAt(0);
                            }

                            if (newHsmsMessages.Count == 0)
                            {
                                this.CurrentStateParameters.MessageReceived = false;
                            }
                        }
                        break;
                    #endregion SELECTED
                }
                // The 1 ms pause keeps the loop from spinning while it waits on flags and timers
                // set by other threads.
                Thread.Sleep(1);
            } while (!bStopHsmsThread);
        }

        /// <summary>
        /// Send message  
        /// and
        /// Provides processing of T3 timer
        /// </summary>
        private void SendMessage()
        {
            // Lock here to avoid other method calls in a mean time
            lock (this)
            {
                // message must be send..
                if (currentHsmsDataMessages.Count == 0)
                {
                    // Reached when SendRequest was set with nothing queued, for example from the
                    // linktest path; clearing the flag stops further attempts.
                    this.logHsms.Error("No message to send!");
                    CurrentStateParameters.SendRequest = false;
                    return;
                }

                // If message is msg-to-be-replied, processing of T3 timer must be implemented
                logHsms.Debug(string.Format("Send message to socket (0x{0:x8})", currentHsmsDataMessages[0].SystemBytes));
                // socket.Send reports success as a bool. Either way the message is dequeued below.
                // SendMessageCompleteEvent is raised only on success.
                if (!socket.Send(currentHsmsDataMessages[0].ToArray()))
                {
                    logHsms.Debug("Send failed");
                    if (currentHsmsDataMessages[0].WBit)
                    {
                        // start T3 timer so that the open transaction times out
                        hsmsTransactions[(int)currentHsmsDataMessages[0].SystemBytes] = new HsmsTransaction(parameter.ReplyTo);
                        hsmsTransactions[(int)currentHsmsDataMessages[0].SystemBytes].SetReplyTimer();
                    }
                }
                else
                {
                    // Any earlier timer with the same system bytes is replaced, so a key holds at
                    // most one running T3.
                    if (currentHsmsDataMessages[0].WBit)
                    {
                        // check if hsmsTransactions hasn't already a transaction with the same system bytes and remove it
                        if (hsmsTransactions.ContainsKey((int)currentHsmsDataMessages[0].SystemBytes))
                            hsmsTransactions.Remove((int)currentHsmsDataMessages[0].SystemBytes);

                        // add transaction (for processing of T3 timer)
                        hsmsTransactions.Add((int)currentHsmsDataMessages[0].SystemBytes, new HsmsTransaction(parameter.ReplyTo));
                        hsmsTransactions[(int)currentHsmsDataMessages[0].SystemBytes].SetReplyTimer();
                    }
                    // fire message sended:
                    // Indicates the send process to be finished to send 
                    // next message.
                    OnSendMessageCompleteEvent(new MessageEventArgs(currentSendTransactions[0]));

                    
                }

                // remove transaction from list and messages from dictionary
                currentSendTransactions.Remove(currentSendTransactions[0]);
                // Both heads are removed together, keeping the two queues paired. Removing the [0]
                // element with Remove acts like RemoveAt(0). SendRequest stays set while more
                // transactions wait, so the next pass sends the next one.
                currentHsmsDataMessages.Remove(currentHsmsDataMessages[0]);

                // Reset the trigger
                CurrentStateParameters.SendRequest = (currentSendTransactions.Count > 0);

            }
        }


        /// <summary>
        /// Receive message 
        /// and
        /// set newHsmsMessage object.
        /// </summary>
        private void ReceiveThread()
        {
            // Frames the byte stream in three stages: a 4-byte length, a 10-byte header, then the
            // body. The length counts header and body together, so 10 means a header-only control
            // message and 18 means a header plus 8 body bytes. Each pass holds the instance lock
            // and advances at most one stage. DataReceived only locks receivedBytes, so it can
            // append during a pass.
            do
            {
                lock (this)
                {
                    byte[] arrData;
                    int cntData;

                    // No new bytes: check the T8 timer of a partly received message.
                    if (receivedBytes.Count <= 0)
                    {
                        // T8 only matters between the bytes of an unfinished message. When it is
                        // exceeded, the partial message is dropped, framing restarts at the length
                        // field, and the flag tells NOT_SELECTED to drop the connection.
                        if (this.newHsmsMessage != null)
                        {
                            if (this.Timers.NetworkIntercharacterTimereExceeded)
                            {
                                logHsms.Debug("T8 Timer exceeded");
                                this.CurrentStateParameters.NetworkInterCharacterTimereExceeded = true;
                                lock (this)
                                {
                                    this.newHsmsMessage = null;
                                }
                                this.currentStateReceive = STATE_RECEIVE.LENGTH_BYTE;
                            }
                            this.Timers.SetNetworkIntercharacterTimer();
                        }
                    }
                    else
                    {
                        // Any buffered byte cancels T8, since data arrived before the
                        // intercharacter limit.
                        Timers.CancelNetworkIntercharacterTimer();
                        switch (currentStateReceive)
                        {
                            case STATE_RECEIVE.LENGTH_BYTE:
                                // A new message object starts with the first length byte and lives
                                // until it is queued or dropped.
                                if (this.newHsmsMessage == null)
                                {
                                    this.newHsmsMessage = new NewHsmsMessage();
                                }

                                lock (this.receivedBytes)
                                {
                                    cntData = receivedBytes.Count;
                                }

                                // Take only the bytes still missing from the length field. With 2
                                // length bytes held and 7 buffered, 2 are taken and the other 5
                                // wait for the header stage on the next pass.
                                if (cntData > (4 - this.newHsmsMessage.CountMessageLength))
                                {
                                    cntData = 4 - this.newHsmsMessage.CountMessageLength;
                                }
                                arrData = new byte[cntData];

                                lock (this.receivedBytes)
                                {
                                    // Copy and RemoveRange run under one lock, so bytes appended
                                    // by DataReceived cannot land between the copy and the
                                    // removal.
                                    Array.Copy(receivedBytes.ToArray(), 0, arrData, 0, cntData);
                                    receivedBytes.RemoveRange(0, cntData);
                                }

                                this.newHsmsMessage.AddData(arrData);

                                if (newHsmsMessage.CountMessageLength == 4)
                                {
                                    currentStateReceive = STATE_RECEIVE.MESSAGE_HEADER;
                                }
                                break;
                            case STATE_RECEIVE.MESSAGE_HEADER:
                                lock (this.receivedBytes)
                                {
                                    cntData = receivedBytes.Count;
                                }

                                lock (this)
                                {
                                    // Same capping for the 10-byte header: with 6 header bytes
                                    // held and 20 buffered, only 4 are taken.
                                    if (cntData > (10 - this.newHsmsMessage.CountMessageHeader))
                                    {
                                        cntData = 10 - this.newHsmsMessage.CountMessageHeader;
                                    }
                                    arrData = new byte[cntData];

                                    lock (this.receivedBytes)
                                    {
                                        Array.Copy(receivedBytes.ToArray(), 0, arrData, 0, cntData);
                                        receivedBytes.RemoveRange(0, cntData);
                                    }

                                    this.newHsmsMessage.AddData(arrData);

                                    if (this.newHsmsMessage.CountMessageHeader == 10)
                                    {
                                        // A header-only message, such as Select or Linktest, is
                                        // complete once its header is read; it is queued and
                                        // framing restarts.
                                        if (this.newHsmsMessage.MessageLength == 10)
                                        {
                                            logHsms.Debug(string.Format("Message received (0x{0:x8})", this.newHsmsMessage.SystemBytes));
                                            lock (this.newHsmsMessages)
                                            {
                                                this.newHsmsMessages.Add(this.newHsmsMessage);
                                            }
                                            this.newHsmsMessage = null;
                                            // The flag is set after the message is in the list, so
                                            // the state machine never sees the flag with an empty
                                            // queue from this step.
                                            CurrentStateParameters.MessageReceived = true;
                                            this.currentStateReceive = STATE_RECEIVE.LENGTH_BYTE;
                                        }
                                        else if (this.newHsmsMessage.MessageLength < 10)
                                        {
                                            // A message length below the header size is invalid: the stream
                                            // cannot be resynchronised, so discard the pending bytes.
                                            logHsms.Debug(string.Format("Invalid message length {0} received, message discarded", this.newHsmsMessage.MessageLength));
                                            lock (this.receivedBytes)
                                            {
                                                receivedBytes.Clear();
                                            }
                                            this.newHsmsMessage = null;
                                            this.currentStateReceive = STATE_RECEIVE.LENGTH_BYTE;
                                        }
                                        else
                                        {
                                            // Any length above 10 means a body follows, and the
                                            // next passes read it.
                                            this.currentStateReceive = STATE_RECEIVE.MESSAGE;
                                        }
                                    }
                                }
                                break;
                            case STATE_RECEIVE.MESSAGE:
                                lock (this.receivedBytes)
                                {
                                    cntData = receivedBytes.Count;
                                }

                                lock (this)
                                {
                                    // Remaining body = MessageLength − 10 − CountMessage. With
                                    // length 18 and 3 body bytes held, 5 remain, so at most 5 of
                                    // the buffered bytes are taken.
                                    if (cntData > (this.newHsmsMessage.MessageLength - this.newHsmsMessage.CountMessage - 10))
                                    {
                                        cntData = (int)(this.newHsmsMessage.MessageLength - this.newHsmsMessage.CountMessage - 10);
                                    }
                                    arrData = new byte[cntData];

                                    lock (this.receivedBytes)
                                    {
                                        Array.Copy(receivedBytes.ToArray(), 0, arrData, 0, cntData);
                                        receivedBytes.RemoveRange(0, cntData);
                                    }

                                    this.newHsmsMessage.AddData(arrData);
                                    // Complete when body plus header equal the stated length, e.g.
                                    // 8 + 10 = 18.
                                    if (this.newHsmsMessage.MessageLength == this.newHsmsMessage.CountMessage + this.newHsmsMessage.CountMessageHeader)
                                    {
                                        logHsms.Debug(string.Format("Message received (0x{0:x8})", this.newHsmsMessage.SystemBytes));
                                        lock (this.newHsmsMessages)
                                        {
                                            this.newHsmsMessages.Add(this.newHsmsMessage);
                                        }
                                        this.newHsmsMessage = null;
                                        CurrentStateParameters.MessageReceived = true;
                                        this.currentStateReceive = STATE_RECEIVE.LENGTH_BYTE;
                                    }
                                }
                                break;
                        }
                    }
                }
                // The instance lock is released before the pause, which lets SendMessage and
                // CreateTransactionItem get in between passes.
                Thread.Sleep(1);
            } while (!bStopReceiveThread);
        }
        #endregion HSMS

        #region Threads

        /// <summary>
        /// Create communication threads
        /// </summary>
        private void InitThreads()
        {
            // Both threads are created with the Thread default of foreground, so they keep the
            // process alive until their stop flags end the loops.
            ThreadStart thrStartHsmsSateMachine = new ThreadStart(ProcessHsms);
            this.threadHsmsStateMachine = new Thread(thrStartHsmsSateMachine);
            bStopHsmsThread = false;
            this.threadHsmsStateMachine.Start();

            // Recevie
            ThreadStart thrStartReceive = new ThreadStart(ReceiveThread);
            this.threadReceive = new Thread(thrStartReceive);
            bStopReceiveThread = false;
            this.threadReceive.Start();
        }

        /// <summary>
        /// Resets the stop flags of the threads
        /// </summary>
        private void StopThreads()
        {
            // Sets both flags to false, the same values InitThreads assigns, which leaves both
            // loops running.
            bStopReceiveThread = false;
            bStopHsmsThread = false;
        }

        #endregion Threads

        #region Tcp/IP
        /// <summary>
        /// Event handler DataReceived
        /// </summary>
        /// <param name="data"></param>
        private void DataReceived(byte[] data)
        {
            // Runs on the socket's callback thread. It only takes the buffer lock, so it never
            // waits for a whole parse pass that holds the instance lock.
            lock (receivedBytes)
            {
                receivedBytes.AddRange(data);
            }
        }

        /// <summary>
        /// Event handler RemoteClosed
        /// </summary>
        /// <param name="state"></param>
        private void RemoteClosed(Object state)
        {
            // After a remote close, SendMessage throws until a new Connected callback. Queued
            // sends and open transactions are kept. In passive mode the listener is stopped and
            // ListenerStarted cleared, so NOT_CONNECTED starts listening again.
            this.logHsms.Debug("Socket closed: " + state.ToString());
            comEnabled = false;

            if (this.CurrentStateParameters.ListenerStarted)
            {
                socket.StopListen();
                socket.Close();
                this.CurrentStateParameters.ListenerStarted = false;
            }
            OnDisconnectEvent(EventArgs.Empty);

            Thread.Sleep(200);

            // Set after DisconnectEvent and a 200 ms pause. Active mode then reconnects on the
            // next pass, because ConnectRequest is still set and no T5 was started here.
            this.currentStateMain = STATE_MAIN.NOT_CONNECTED;
        }

        /// <summary>
        /// Event handler Connected
        /// </summary>
        void Connected()
        {
            // Acts only if the socket reports a connection. The state moves to CONNECTED only from
            // NOT_CONNECTED or WAIT_FOR_CLIENT, so a callback during NOT_SELECTED or SELECTED does
            // not restart the handshake.
            if (socket.IsConnected)
            {
                this.logHsms.Debug("Connected");
                comEnabled = true;
                OnConnectEvent(EventArgs.Empty);

                if (this.currentStateMain == STATE_MAIN.NOT_CONNECTED || this.currentStateMain == STATE_MAIN.WAIT_FOR_CLIENT)
                {
                    this.currentStateMain = STATE_MAIN.CONNECTED;
                    OnConnectEvent(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Send Bytes
        /// </summary>
        /// <param name="data"></param>
        private void Send(byte[] data)
        {
            // Used for control messages. Data is skipped when the socket is not connected, and the
            // result of socket.Send is not checked, unlike the data path in SendMessage.
            if (socket.IsConnected)
            {
                    socket.Send(data);
            }
        }
        #endregion Tcp/IP

        #region Process received messagess/messages to send
        
        /// <summary>
        /// Message received! 
        ///     Process it!
        /// </summary>
        private void MessageReceived()
        {
            // Handles the head of newHsmsMessages without removing it; the SELECTED case removes
            // it afterwards. It either closes a transaction, opens a new one, or answers with an
            // error reply.
            try
            {

                // log bin
                logHsmsBin.Info(
                    string.Format("Recv S{0},F{1} (0x{2:x8})\r\n{3}\r\n",
                        newHsmsMessages[0].Stream, newHsmsMessages[0].Function, newHsmsMessages[0].SystemBytes, newHsmsMessages[0].ToBinString()));
                
                // parse message

                Message message = null;
                Transaction transaction = null;
                MessageEventArgs e = null;

                try
                {
                    // The parsing direction comes from the library's IsHost setting: a host parses
                    // incoming messages as equipment-to-host.
                    message = Message.Parse(
                        newHsmsMessages[0].Stream,
                        newHsmsMessages[0].Function,
                        newHsmsMessages[0].ItemDataToArray(),
                        Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? MessageDirection.EQUIPMENT_TO_HOST : MessageDirection.HOST_TO_EQUIPMENT);
                }

                // Check if message is valid, if not...
                catch (ParsingException ex)
                {
                    // On a parse error, a transaction without a primary is built around the
                    // received header. MessageErrorEvent is raised and an IllegalData reply is
                    // queued. If communication is disabled by then, SendMessage throws and the
                    // outer catch reports a second MessageErrorEvent.
                    this.logHsms.Error(ex);
                    
                    // ...create message error transaction
                    transaction = new Transaction(
                        new MessageIdentifier(),
                        null,
                        new TransactionItem(newHsmsMessages[0].SystemBytes));
                    transaction.AttachMessageHeader(newHsmsMessages[0].MessageHeader);
                    e = new MessageEventArgs(transaction);

                    // ...banish the transaction
                    OnMessageErrorEvent(e);

                    // ...and return the message.
                    transaction.AddSecondary(IllegalData.Create(transaction.MessageHeader));
                    // The reply is only queued here; the state machine sends it on a later pass
                    // through SendRequest.
                    SendMessage(transaction);
                    
                    // message denied
                    return;
                }

                logSecsII.Info("Recv (0x" + newHsmsMessages[0].SystemBytes.ToString("x8") + ") <- " + message.ToString());

                // Replies, and stream 9 messages even when primary, are matched to an open
                // transaction by system bytes. A match closes that transaction with the received
                // message as its secondary.
                if (newHsmsMessages[0].IsSecondary || newHsmsMessages[0].Stream == 9)
                {
                    lock (this)
                    {
                        if (openTransaction.ContainsKey(newHsmsMessages[0].SystemBytes))
                        {
                            transaction = openTransaction[newHsmsMessages[0].SystemBytes];
                            openTransaction.Remove(newHsmsMessages[0].SystemBytes);
                            transaction.AddSecondary(message);
                        }
                    }
                }
                // A primary that matched nothing opens a new transaction under the received system
                // bytes, so the reply queued later reuses them.
                if (transaction == null && newHsmsMessages[0].IsPrimary)
                {
                    transaction = new Transaction(
                        new MessageIdentifier(),
                        message,
                        new TransactionItem(newHsmsMessages[0].SystemBytes));
                    transaction.AttachMessageHeader(newHsmsMessages[0].MessageHeader);
                }

                // A reply with no open transaction, for example one arriving after its T3 timer
                // removed it, is dropped without any event.
                if (transaction == null)
                {
                    logHsms.Debug(string.Format("No open transaction for received reply (0x{0:x8}), message discarded", newHsmsMessages[0].SystemBytes));
                    return;
                }
               
                // The device check runs after matching, so a matched reply with a foreign session
                // id has already left openTransaction. The UnrecognizedDeviceId reply is queued
                // and MessageReceivedEvent is not raised.
                if (!this.IgnoreDeviceID && newHsmsMessages[0].SessionID != deviceId)
                {
                    transaction.AddSecondary(UnrecognizedDeviceId.Create(transaction.MessageHeader));
                    SendMessage(transaction);
                    return;
               }

               e = new MessageEventArgs(transaction);

               // Stops the T3 timer keyed by the same int cast of the system bytes used when
               // sending. Dictionary.Remove returns false for a missing key, so received primaries
               // pass through without effect.
               hsmsTransactions.Remove((int)newHsmsMessages[0].SystemBytes);
               OnMessageReceivedEvent(e);
            }
            catch (Exception e)
            {
                // Catches anything from parsing onward, including exceptions from public
                // SendMessage and from MessageReceivedEvent handlers, and reports it as
                // MessageErrorEvent.
                this.logHsms.Error("Received invalid message S" + newHsmsMessages[0].Stream + "F" + newHsmsMessages[0].Function);
                this.logHsms.Error(e);

                Transaction tempTransaction = new Transaction(new MessageIdentifier(), this);
                tempTransaction.AttachMessageHeader(newHsmsMessages[0].MessageHeader);
                MessageEventArgs args = new MessageEventArgs(tempTransaction);
                OnMessageErrorEvent(args);
            }
        }

        /// <summary>
        /// Reply timout?
        /// </summary>
        /// <returns></returns>
        private int[] ReplyTimereExceeded()
        {
            // Expired keys are gathered into a list first because the caller removes them from
            // hsmsTransactions. Removing entries while enumerating Keys would throw
            // InvalidOperationException.
            Dictionary<int, HsmsTransaction>.KeyCollection keys = hsmsTransactions.Keys;
            List<int> indexesExceeded = new List<int>();

            if (keys == null)
                return null;

            foreach (int i in keys)
            {
                if (hsmsTransactions[i].ReplyTimereExceeded)
                {
                    indexesExceeded.Add(i);
                }
            }
            // Null, not an empty array, means no T3 timer has expired; SELECTED uses that null to
            // decide whether received messages are handled on this pass.
            if (indexesExceeded.Count > 0)
            {
                return indexesExceeded.ToArray();
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Connection Control

        #region client
        /// <summary>
        /// Start async connect
        /// </summary>
        private void ConnectToServer()
        {
            // Throws SecsLibCommException when the socket is already connected or the state is not
            // NOT_CONNECTED; otherwise starts the asynchronous connect to the remote address.
            if (socket.IsConnected)
                throw new SecsLibCommException("Already connected to client");
            else if (this.currentStateMain == STATE_MAIN.NOT_CONNECTED)
                socket.StartConnect(parameter.RemoteIp, parameter.RemotePort);
            else
                throw new SecsLibCommException("Not in the NOT_CONNECTED State");
        }
        #endregion client

        #region Utilities
        
        /// <summary>
        /// Send a seperate request to the entity that this object is connected to. 
        /// It's send without a check, they could be connected or not.
        /// </summary>
        private void SendSeperateRequest()
        {
            // Uses up one transaction id. The result of socket.Send is ignored, so an unconnected
            // socket produces no error here.
            SeperateReq seperateReq = new SeperateReq(CreateTransactionItem().TransactionId);
            socket.Send(seperateReq.ToArray());
        }

        /// <summary>
        /// Only acts before a session exists: T5 is restarted and the state set back to
        /// NOT_CONNECTED, so active mode retries the connect after the separation timeout. Errors
        /// in later states are left to RemoteClosed.
        /// </summary>
        private void socket_ConnectionErrorEvent(object sender, EventArgs e)
        {
            if (this.currentStateMain == STATE_MAIN.NOT_CONNECTED || this.currentStateMain == STATE_MAIN.WAIT_FOR_CLIENT)
            {
                this.logHsms.Error("TCP connection error. Try reconnect after T5");
                Timers.SetSeperationTimer();
                this.currentStateMain = STATE_MAIN.NOT_CONNECTED;
            }
        }
        #endregion

        #endregion Connection Control

    }
}
