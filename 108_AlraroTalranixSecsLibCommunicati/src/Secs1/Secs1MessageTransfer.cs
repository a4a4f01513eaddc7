/*
 * Carries SECS-I messages over a serial port with four worker threads that share this object's
 * fields. ReceiveThread copies each byte from the port into receiveFifo. ProcessBtp runs the
 * handshake and block state machine: it sends blocks and collects checksum-verified received
 * blocks into receivedBlocks. ProcessTransaction assembles those blocks into messages, tracks
 * awaited next blocks and reply timers, and raises the events. Outgoing transactions are queued by
 * SendMessage; SendLoop cuts one into blocks once the link is idle, and ProcessTransaction hands
 * each block to ProcessBtp through SendRequest and whTransactionThread. EnableCommunication must
 * run before anything flows, and Dispose stops it.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Communication.Secs1 {
  /// <summary>
  /// The constructor only prepares the port and threads. The nested state fields below are read and
  /// written by several threads: lock(this) guards the block under assembly and the received-block
  /// list, and lock(sendQueue) guards the outgoing queue.
  /// </summary>
  [Serializable]
  public class Secs1MessageTransfer : ISecsCommunication, IDisposable {

    /// <summary>
    /// Single-byte line-control codes, the ASCII ENQ, EOT, ACK and NAK characters. ProcessBtp
    /// compares received bytes against them, and SendHandshakeCode writes each one alone on the
    /// line.
    /// </summary>
    private class HandshakeCodes {
      private static byte m_enq = 0x05;
      private static byte m_eot = 0x04;
      private static byte m_ack = 0x06;
      private static byte m_nak = 0x15;

      public static byte ENQ {
        get { return m_enq; }
      }

      public static byte EOT {
        get { return m_eot; }
      }

      public static byte ACK {
        get { return m_ack; }
      }

      public static byte NAK {
        get { return m_nak; }
      }
    }

    /// <summary>
    /// Each worker thread has a stop flag that its loop tests only at the end of an iteration, so a
    /// thread ends after finishing its current step, including any wait inside it.
    /// </summary>
    Thread threadBtp;
    bool bThreadBtpStop;
    Thread threadReceive;
    bool bThreadReceiveStop;
    Thread threadTransaction;
    bool bThreadTransactionStop;
    EventWaitHandle whReceiveThread;
    /// <summary>
    /// Manual-reset handle that MESSAGE_SEND resets and waits on for each block. ProcessBtp sets it
    /// after the block's ACK or after the retry limit fails the send, and Dispose sets it to
    /// release a waiting thread.
    /// </summary>
    EventWaitHandle whTransactionThread;

    /// <summary>
    /// Blocks that passed the checksum. ProcessBtp appends them and ProcessTransaction takes them
    /// from the front, both under lock(this), so blocks are handled in arrival order.
    /// </summary>
    List<Block> receivedBlocks = new List<Block>();
    /// <summary>
    /// Byte buffer between ReceiveThread, which adds bytes, and ProcessBtp, which takes them; the
    /// constructor builds it with 1024.
    /// </summary>
    ReceiveFifo receiveFifo;

    Secs1ProtocolParameters parameter;
    System.IO.Ports.SerialPort serial;

    ManualResetEvent dataReceivedEvent;
    /// <summary>
    /// Last byte taken by GetByte. A state that reads a byte also sets the next state, and that
    /// next state inspects this value on the following pass of the loop.
    /// </summary>
    byte receivedByte;

    /// <summary>
    /// The block ProcessBtp is assembling byte by byte. It is replaced on each valid length byte,
    /// so a block abandoned by a timeout is overwritten by the next one.
    /// </summary>
    Block block;
    /// <summary>
    /// The block ProcessTransaction is classifying; GetNextBlockHeader derives the next expected
    /// header from it.
    /// </summary>
    Block newBlock;
    /// <summary>
    /// Blocks of the message being assembled. MessageReceived reads it and IsBlockDuplicate
    /// compares new blocks against it, so it keeps the last message until another first block
    /// replaces it.
    /// </summary>
    BlockMessage blockMessage;
    /// <summary>
    /// Counter behind CreateTransactionItem; it starts at 0 and is post-incremented.
    /// </summary>
    uint transactionId;

    /// <summary>
    /// Outgoing blocks of the message being sent, stored as pairs: the byte[] holding the whole
    /// wire block at an even index, and its int length byte at the next index. indexByteMessage
    /// points at the byte[] now in flight and moves by 2. For example, a three-block message has
    /// Count 6 and is finished once the index reaches 6.
    /// </summary>
    System.Collections.ArrayList byteMessage = new System.Collections.ArrayList();
    int indexByteMessage;
    /// <summary>
    /// Set once the port opens, and cleared by ReceiveThread or Send when they find the port
    /// closed; IsConnectionEnabled reports it.
    /// </summary>
    bool comEnabled = false;

    /// <summary>
    /// The transaction whose blocks are going out. TRIES fails it when the retry limit is passed,
    /// and the reply-timeout check fails it when the reply does not come in time.
    /// </summary>
    Alraro.Talranix.SecsLib.Data.Transaction.Transaction currentSendTransaction;

    /// <summary>
    /// Entries keyed by system bytes (as int) for which a block is awaited: either the reply to an
    /// open primary sent by SendLoop, or the next block of a multi-block message being received.
    /// Each entry holds the expected block header and a reply timer. SendLoop starts no new send
    /// while any entry exists.
    /// </summary>
    Dictionary<int, E4Transaction> e4Transactions = new Dictionary<int, E4Transaction>();
    /// <summary>
    /// Key of the entry being worked on, or -1 for none. The timeout checks and MessageReceived
    /// remove the matching entry and put this back to -1.
    /// </summary>
    int currentTransactionId = -1;

    /// <summary>
    /// Sent primaries that expect a reply, keyed by transaction id. MessageReceived pairs an
    /// incoming secondary with its entry and removes it, and the failure path in TRIES removes it
    /// as well.
    /// </summary>
    Dictionary<uint, Alraro.Talranix.SecsLib.Data.Transaction.Transaction> openTransaction = new Dictionary<uint, Alraro.Talranix.SecsLib.Data.Transaction.Transaction>();

    /// <summary>
    /// True while no send is in progress. SendLoop clears it when it takes a transaction. It is set
    /// again when the last block is ACKed or when the retry limit fails the send.
    /// </summary>
    bool lastMessageSent = true;

    Queue<Alraro.Talranix.SecsLib.Data.Transaction.Transaction> sendQueue = new Queue<Alraro.Talranix.SecsLib.Data.Transaction.Transaction>();
    /// <summary>
    /// Wakes SendLoop early: SendMessage sets it at once, and a completed send sets it after 10 ms.
    /// Without a signal, SendLoop checks again every 200 ms.
    /// </summary>
    AutoResetEvent newMsg = new AutoResetEvent(false);

    ILogger logSecsI, logSecsIbin, logSecsII;

    /// <summary>
    /// Own device ID. It goes into every header MakeByteMessage builds and is compared with
    /// incoming message headers in MessageReceived.
    /// </summary>
    ushort deviceId;

    /// <summary>
    /// When false, MessageReceived answers a message whose device ID differs from deviceId with an
    /// UnrecognizedDeviceId reply. Blocks for an ID that Devices does not know are answered that
    /// way in ProcessTransaction regardless of this flag.
    /// </summary>
    public bool IgnoreDeviceID { get; set; }

    /// <summary>
    /// The setter casts, so a parameter object of any other type throws InvalidCastException. The
    /// serial port is built from the parameters in the constructor, so assigning new ones later
    /// does not change the port, baud rate or framing; the timeouts and retry limit are read each
    /// time they are used.
    /// </summary>
    public IProtocolParameters Parameters {
      get { return parameter; }
      set { parameter = (Secs1ProtocolParameters)value; }
    }

    public ushort DeviceID {
      get { return deviceId; }
    }

    public Secs1ProtocolParameters Secs1ProtocolParameters {
      get { return parameter; }
    }
    
    public bool RemoteIsHost { get; set; }

    /// <summary>
    /// Nested state machines. currentState_Btp selects the block transfer phase, and the sub-state
    /// of that phase decides the step. currenState_TRANSACTION selects between block handling and
    /// sending. SendLoop reads currentState_Btp and currenState_TRANSACTION to decide when a new
    /// send may start.
    /// </summary>
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE;
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE currentState_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.WAIT_FOR_LENGTH_BYTE;
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION currentState_COMPLETION;
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_RECEIVE currentState_COMPLETION_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_RECEIVE.LISTEN;
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_SEND currentState_COMPLETION_SEND = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_SEND.LISTEN;
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SEND_ENQ;
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION currenState_TRANSACTION = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION.BLOCK_RECEIVE;
    Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;

    /// <summary>
    /// Creates the three worker threads without starting them. The port is not opened here; that
    /// happens in EnableCommunication.
    /// </summary>
    public Secs1MessageTransfer(CommunicationSettings param) {
      parameter = param.Secs1Param;
      receiveFifo = new ReceiveFifo(1024);

      dataReceivedEvent = new ManualResetEvent(false);
      whReceiveThread = new ManualResetEvent(false);
      whTransactionThread = new ManualResetEvent(false);

      ThreadStart starter = new ThreadStart(ReceiveThread);

      threadReceive = new Thread(starter);
      bThreadReceiveStop = false;

      ThreadStart starter2 = new ThreadStart(ProcessBtp);
      threadBtp = new Thread(starter2);
      bThreadBtpStop = false;

      ThreadStart starter3 = new ThreadStart(ProcessTransaction);
      threadTransaction = new Thread(starter3);
      bThreadTransactionStop = false;

      // The port name is built from the number, so PortNumber 3 gives "COM3"; parity, data bits
      // and stop bits come from the same settings.
      serial = new SerialPort("COM" + parameter.PortSettings.PortNumber,
                                        parameter.BaudRate,
                                        parameter.PortSettings.Parity,
                                        parameter.PortSettings.DataBits,
                                        parameter.PortSettings.StopBits);

      // The own ID and 0 are registered with Devices, which is the set IS_KNOWN_DEVICE checks
      // incoming blocks against.
      deviceId = (ushort)param.DeviceID;

      Devices.Add(deviceId);
      Devices.Add(0); //Special device Id: every device accepts this

      // SECS-I logs protocol steps, SECS-I:II logs decoded messages, and SECS-I-BIN logs raw
      // received blocks.
      logSecsI = LogManager.GetInstance().CreateLogger("SECS-I");
      logSecsII = LogManager.GetInstance().CreateLogger("SECS-I:II");
      logSecsIbin = LogManager.GetInstance().CreateLogger("SECS-I-BIN");
    }

    /// <summary>
    /// Raises all stop flags and sets both wait handles, so a transaction thread blocked in
    /// MESSAGE_SEND wakes. It then disposes the port and aborts the three worker threads. The
    /// SendLoop thread is not aborted; it ends once it sees bThreadTransactionStop after its
    /// current wait of up to 200 ms.
    /// </summary>
    public void Dispose() {
      bThreadTransactionStop = true;
      bThreadBtpStop = true;
      bThreadReceiveStop = true;

      whReceiveThread.Set();
      whTransactionThread.Set();

      serial.Dispose();
      threadReceive.Abort();
      threadTransaction.Abort();
      threadBtp.Abort();
    }

    /// <summary>
    /// Raises the stop flags only; each loop finishes its current iteration before it ends.
    /// </summary>
    void StopThreads() {
      bThreadBtpStop = true;
      bThreadReceiveStop = true;
      bThreadTransactionStop = true;
    }

    #region Thread BTP Secs1

    /// <summary>
    /// Thread for block transfer protocol layer wich checks the communication via handshake codes.
    /// </summary>
    void ProcessBtp() {
      // The try wraps the whole loop, so any exception is logged and ends the block transfer
      // thread for good. Each pass handles one state step and then sleeps 1 ms. A step that waits
      // on the FIFO blocks for at most its own timeout.
      try {
        do {
          switch (currentState_Btp) {
              #region STATE_BTP.IDLE
            case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE:
              switch (currentState_IDLE) {
                // IDLE alternates between SEND_REQUEST and LISTEN, so a pending send request is
                // checked between zero-wait polls of the FIFO. ProcessTransaction raises
                // SendRequest in MESSAGE_SEND.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST:
                  if (CurrentStateParameters.SendRequest == true) {
                    logSecsI.Debug("STATE_IDLE.SEND_REQUEST: Send request attempt");
                    currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.LINE_CONTROL;
                    currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SEND_ENQ;
                  } else {
                    currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.LISTEN;
                  }
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.LISTEN:
                  // A zero timeout only polls, so IDLE does not block while waiting for either
                  // side to start.
                  if (receiveFifo.WaitForData(0)) {
                    GetByte();
                    logSecsI.Debug("STATE_IDLE.LISTEN: Byte " + receivedByte + " received");
                    currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.IS_ENQ;
                  } else {
                    currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
                  }
                  break;

                // Any byte other than ENQ received while idle is dropped, and the machine goes
                // back to checking for a send request.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.IS_ENQ:
                  if (CompareBytes(receivedByte, HandshakeCodes.ENQ)) {
                    logSecsI.Debug("STATE_IDLE.ENQ: ENQ (Request To Send) received");
                    currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.LINE_CONTROL;
                    currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SEND_EOT;
                  } else {
                    currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
                  }
                  break;
              }

              break;
              #endregion

              #region STATE_BTP.LINE_CONTROL
            case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.LINE_CONTROL:
              switch (currentState_LINE_CONTROL) {
                // Starting a send: ENQ asks the other side for the line, and LISTEN then waits up
                // to ProtocolTO for its answer.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SEND_ENQ:
                  logSecsI.Debug("STATE_LINE_CONTROL.SEND_ENQ: Send handshakecode ENQ");
                  SendHandshakeCode(HandshakeCodes.ENQ);
                  currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.LISTEN;
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.LISTEN:
                  // If no byte arrives within ProtocolTO, the attempt counts as a failure in
                  // TRIES.
                  if (receiveFifo.WaitForData(parameter.ProtocolTO)) {
                    currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SLAVE_AND_ENQ;
                    GetByte();
                  } else {
                    logSecsI.Debug("STATE_LINE_CONTROL.LISTEN: No answer from host, go to state TRIES");
                    currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.TRIES;
                  }
                  break;

                // An ENQ answered by an ENQ is contention. When this side is not Master it yields:
                // it sends EOT and receives the other side's block. SendRequest stays set, so
                // after that receive it returns through IDLE.SEND_REQUEST and sends its own ENQ
                // again. A Master ignores the other ENQ; the EOT test then fails and it listens
                // again.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SLAVE_AND_ENQ:
                  if (parameter.Master == false && CompareBytes(HandshakeCodes.ENQ, receivedByte)) {
                    logSecsI.Debug("STATE_LINE_CONTROL.SLAVE_AND_ENQ: Contention");
                    currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SEND_EOT;
                  } else {
                    currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.EOT;
                    // SendRequest is cleared as soon as any non-contention byte arrives, before
                    // EOT is confirmed. Later retries go from TRIES straight to SEND_ENQ and do
                    // not need it.
                    CurrentStateParameters.SendRequest = false;
                  }
                  break;

                // Grants the line to the other side, whose length byte is then expected within
                // ProtocolTO.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SEND_EOT:
                  SendHandshakeCode(HandshakeCodes.EOT);
                  logSecsI.Debug("STATE_LINE_CONTROL.SEND_EOT: Send handshake code EOT (Ready To Receive)");
                  currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.RECEIVE;
                  currentState_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.WAIT_FOR_LENGTH_BYTE;
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.EOT:
                  // EOT means the line is ours and the block goes out. Any other byte is ignored,
                  // and LISTEN waits again for up to ProtocolTO without counting a try.
                  if (CompareBytes(receivedByte, HandshakeCodes.EOT)) {
                    logSecsI.Debug("STATE_LINE_CONTROL.EOT: EOT received");
                    currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.SEND;
                  } else {
                    logSecsI.Debug("STATE_LINE_CONTROL.EOT: No EOT receivef");
                    currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.LISTEN;
                  }
                  break;

                // One retry counter serves both the ENQ timeout and a block that was not ACKed.
                // SendLoop resets it to 0 per transaction, so it counts across all blocks of one
                // message. With RetryLimit 3, Tries reaches 1, 2 and 3, each time going back to
                // SEND_ENQ; at 4 the send fails, so ENQ goes out four times if no answer ever
                // comes.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.TRIES:
                  CurrentStateParameters.Tries += 1;

                  // On failure the whole transaction fails: the error event is raised and any
                  // reply bookkeeping is removed. The transaction state is put back to
                  // BLOCK_RECEIVE before whTransactionThread is set, so the waiting MESSAGE_SEND
                  // step returns and the remaining blocks are not sent. SendMessageCompleteEvent
                  // is not raised for it.
                  if (CurrentStateParameters.Tries > parameter.RetryLimit) {
                    logSecsI.Debug("STATE_LINE_CONTROL.TRIES: Send failed");
                    logSecsI.Info("Send failed");
                    CurrentStateParameters.SendRequest = false;
                    lastMessageSent = true;

                    currentSendTransaction.SetFailed(TransactionFailure.Communication);
                    OnMessageErrorEvent(new MessageEventArgs(currentSendTransaction));

                    if (currentSendTransaction.IsOpen) {
                      e4Transactions.Remove((int)currentSendTransaction.TransactionId.TransactionId);
                      logSecsI.Info("e4 Removed " + currentSendTransaction.TransactionId.TransactionId.ToString("x8"));
                      openTransaction.Remove(currentSendTransaction.TransactionId.TransactionId);
                    }

                    currentTransactionId = -1;
                    currenState_TRANSACTION = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION.BLOCK_RECEIVE;
                    whTransactionThread.Set();

                    currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE;
                    currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
                  } else {
                    currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.SEND_ENQ;
                  }
                  break;
              }
              break;
              #endregion

              #region STATE_BTP.SEND
            // Writes the block at indexByteMessage: the length byte, that many header and data
            // bytes, and two checksum bytes. So length 10 writes 13 bytes and length 254 writes
            // 257. A write that throws is logged and still goes to COMPLETION, where the missing
            // ACK leads to a retry.
            case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.SEND:
              if (indexByteMessage < byteMessage.Count) {
                logSecsI.Debug("STATE_BTP.SEND: Send block");
                try {
                  Send((byte[])byteMessage[indexByteMessage], 0, (Int32)(byteMessage[indexByteMessage + 1]) + 2 + 1);
                } catch (Exception e) {
                  logSecsI.Error(e.Message);
                }
                currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.COMPLETION;
                currentState_COMPLETION = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION.SEND;
                currentState_COMPLETION_SEND = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_SEND.LISTEN;
              }

              break;
              #endregion

              #region STATE_BTP.RECEIVE
            // RECEIVE starts after our EOT. The length byte must come within ProtocolTO and every
            // following byte within InterChrTO. A timeout at either point sends NAK and leaves the
            // partial block behind.
            case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.RECEIVE:
              switch (currentState_RECEIVE) {
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.WAIT_FOR_LENGTH_BYTE:
                  if (receiveFifo.WaitForData(parameter.ProtocolTO)) {
                    currentState_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.CHECK_LENGTH_BYTE;
                    GetByte();
                  } else {
                    logSecsI.Debug("STATE_RECEIVE.WAIT_FOR_LENGTH_BYTE: No length byte received (protocol timeout)");
                    SendHandshakeCode(HandshakeCodes.NAK);
                    currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE;
                    currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
                  }
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.CHECK_LENGTH_BYTE:
                  // Lengths 10 to 254 are accepted, from a header alone up to a header plus 244
                  // data bytes. A bad length byte does not get a NAK at once: COMPLETION.RECEIVE
                  // first reads and discards bytes until the line is quiet for InterChrTO.
                  if (IsValidLengthByte(receivedByte)) {
                    // The new block is created under lock(this), the same lock ProcessTransaction
                    // holds while it reads receivedBlocks.
                    lock (this) {
                      block = new Block();
                      block.LengthByte = receivedByte;
                    }

                    currentState_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.LISTEN;
                  } else {
                    logSecsI.Debug("STATE_RECEIVE.CHECK_LENGTH_BYTE: Invalid length byte received");
                    currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.COMPLETION;
                    currentState_COMPLETION = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION.RECEIVE;
                    currentState_COMPLETION_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_RECEIVE.LISTEN;
                  }
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.LISTEN:
                  if (receiveFifo.WaitForData(parameter.InterChrTO)) {
                    GetByte();
                    currentState_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.DONE;
                  } else {
                    logSecsI.Debug("STATE_RECEIVE.LISTEN: No Character received (inter character timeout, send NAK to host");
                    SendHandshakeCode(HandshakeCodes.NAK);
                    currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE;
                    currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
                  }
                  break;

                // Routes each byte by position: the first 10 go to the header, then bytes go to
                // data until header plus data equals the length byte, then come two checksum
                // bytes. For length 14 that is 10 header, 4 data and 2 checksum bytes after the
                // length byte; for length 10 the data part is skipped. Until the second checksum
                // byte, the state returns to LISTEN for the next byte.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.DONE:
                  if (block.BlockHeader.Count < 10) {
                    lock (this) {
                      block.BlockHeader.Add(receivedByte);
                    }
                  } else if (System.Convert.ToInt32(block.LengthByte) > block.BlockHeader.Count + block.Data.Count) {
                    lock (this) {
                      block.Data.Add(receivedByte);
                    }
                  } else if (block.CheckSum.Count < 2) {
                    lock (this) {
                      block.CheckSum.Add(receivedByte);
                    }

                    if (block.CheckSum.Count == 2) {
                      currentState_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.CHECKSUM_OK;
                      break;
                    }
                  }

                  currentState_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.LISTEN;
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.CHECKSUM_OK:
                  logSecsI.Debug("STATE_RECEIVE.DONE: Block received, check cheksum");
                  // Compare checks the two received checksum bytes against the header and data. A
                  // mismatch goes through COMPLETION.RECEIVE, which waits for the line to go quiet
                  // and then sends NAK.
                  if (block.CheckSum.Compare(block.BlockHeader, block.Data)) {
                    logSecsI.Debug("STATE_RECEIVE.CHECKSUM_OK: Checksum OK");
                    currentState_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.BLOCK_RECEIVED;
                  } else {
                    logSecsI.Debug("STATE_RECEIVE.CHECKSUM_OK: Checksum not OK");
                    currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.COMPLETION;
                    currentState_COMPLETION = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION.RECEIVE;
                    currentState_COMPLETION_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_RECEIVE.LISTEN;
                  }
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_RECEIVE.BLOCK_RECEIVED:
                  // ACK goes out before the block is queued. Duplicates are not detected here but
                  // later in ProcessTransaction, so a repeated block is ACKed again and then
                  // dropped there.
                  SendHandshakeCode(HandshakeCodes.ACK);
                  logSecsI.Debug("STATE_RECEIVE.BLOCK_RECEIVED: Block received, send ACK");
                  lock (this) {
                    receivedBlocks.Add(block);
                  }
                  currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE;
                  currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
                  break;
              }

              break;
              #endregion

              #region STATE_BTP.COMPLETION
            case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.COMPLETION:
              switch (currentState_COMPLETION) {
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION.SEND:
                  switch (currentState_COMPLETION_SEND) {
                    // After our block, the other side has ProtocolTO to answer. Silence or any
                    // byte other than ACK goes to TRIES, which resends the same block starting
                    // with a new ENQ; indexByteMessage is not advanced.
                    case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_SEND.LISTEN:
                      logSecsI.Debug("STATE_COMPLETION_SEND.LISTEN: Wait for ACK");
                      if (receiveFifo.WaitForData(parameter.ProtocolTO)) {
                        GetByte();
                        currentState_COMPLETION_SEND = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_SEND.IS_ACK;
                      } else {
                        logSecsI.Debug("STATE_COMPLETION_SEND.LISTEN: Protocol Timeout, go to state STATE_LINE_CONTROL.TRIES");
                        currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.LINE_CONTROL;
                        currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.TRIES;
                      }
                      break;

                    case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_SEND.IS_ACK:
                      if (CompareBytes(receivedByte, HandshakeCodes.ACK)) {
                        logSecsI.Debug("STATE_COMPLETION_SEND.ACK: ACk received, block sent");
                        currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE;
                        currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
                        // Releases MESSAGE_SEND in ProcessTransaction, which then moves on to the
                        // next block.
                        whTransactionThread.Set();
                      } else {
                        logSecsI.Debug("STATE_COMPLETION_SEND.ACK: No ACk received, block wasn't sent, go to state tries");
                        currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.LINE_CONTROL;
                        currentState_LINE_CONTROL = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_LINE_CONTROL.TRIES;
                      }
                      break;
                  }
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION.RECEIVE: {
                    switch (currentState_COMPLETION_RECEIVE) {
                      // Drains the line: each byte that arrives within InterChrTO is discarded and
                      // the state stays LISTEN. Only when no byte arrives for InterChrTO is NAK
                      // sent and the machine returned to IDLE.
                      case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_COMPLETION_RECEIVE.LISTEN:
                        if (receiveFifo.WaitForData(parameter.InterChrTO)) {
                          GetByte();
                        } else {
                          logSecsI.Debug("STATE_COMPLETION_RECEIVE.LISTEN: NAK sent");
                          SendHandshakeCode(HandshakeCodes.NAK);
                          currentState_Btp = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE;
                          currentState_IDLE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_IDLE.SEND_REQUEST;
                        }
                        break;
                    }
                  }
                  break;
              }
              break;
              #endregion
          }

          // The stop flag is tested here, after each step.
          Thread.Sleep(1);
        } while (bThreadBtpStop == false);
      } catch (Exception e3) {
        logSecsI.Error(e3.ToString());
      }
    }
    #endregion

    /// <summary>
    /// Thread for transaction routine, checks transaction timers and root
    /// received messages to apllicationlayer
    /// </summary>
    void ProcessTransaction() {
      // The try is inside the loop, so an exception in a step is logged and the loop carries on in
      // whatever state was set before it. BLOCK_RECEIVE is the resting state. In MESSAGE_SEND this
      // thread blocks once per block, and blocks that ProcessBtp receives meanwhile wait in
      // receivedBlocks.
      do {
        try {
          switch (currenState_TRANSACTION) {
              #region STATE_TRANSACTION.BLOCK_RECEIVE
            case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION.BLOCK_RECEIVE:

              switch (currentState_TRANSACTION_BLOCK_RECEIVE) {
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED:
                // Takes at most one block per pass from the front of receivedBlocks and classifies
                // it on the following passes. The two timer checks below run on every pass,
                // whether or not a block was taken.
                lock (this) {
                    if (receivedBlocks.Count > 0) {
                      newBlock = (Block)receivedBlocks[0];
                      logSecsIbin.Info(string.Format("Recv Block S{0},F{1} (0x{2:x8}) (Nr: {3}, Len: {4})\r\n{5}\r\n", newBlock.BlockHeader.Stream, newBlock.BlockHeader.Function, newBlock.BlockHeader.SystemBytes, newBlock.BlockHeader.BlockNr, newBlock.LengthByte.ToString("x2"), newBlock.ToBinString()));
                      receivedBlocks.RemoveAt(0);
                      currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_KNOWN_DEVICE;
                    }

                    // The inter-block timeout is armed only while a multi-block message waits for
                    // its next block. The awaited entry is removed, and if it belonged to a sent
                    // primary still waiting for a reply, that transaction fails as BlockStarved.
                    if (Timers.InterBlockTimer > parameter.InterBlockTO && Timers.interBlockTimerSet == true) {
                      logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED: Inter block timeout");
                      e4Transactions.Remove(currentTransactionId);
                      logSecsI.Info("e4 Removed " + currentTransactionId.ToString("x8"));
                      if (openTransaction.ContainsKey((uint)currentTransactionId) && openTransaction[(uint)currentTransactionId].IsOpen) {
                        openTransaction[(uint)currentTransactionId].SetFailed(TransactionFailure.BlockStarved);
                        OnMessageErrorEvent(new MessageEventArgs(openTransaction[(uint)currentTransactionId]));
                        openTransaction.Remove((uint)currentTransactionId);
                      }
                      currentTransactionId = -1;
                    }

                    // The reply timeout applies only to the current entry whose reply timer is
                    // running; MESSAGE_SEND starts that timer after the last block of an open
                    // primary. The entry is dropped, which frees SendLoop, and the sent
                    // transaction is reported through MessageReplyTimeoutEvent.
                    if (currentTransactionId != -1 && e4Transactions.Count > 0 && e4Transactions[currentTransactionId].ReplyTimerSet == true && e4Transactions[currentTransactionId].ReplyTimer > parameter.ReplyTO) { //T3
                      logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED: Reply timeout");
                      e4Transactions.Remove(currentTransactionId);
                      logSecsI.Info("e4 Removed " + currentTransactionId.ToString("x8"));
                      currentTransactionId = -1;
                      currentSendTransaction.SetFailed(TransactionFailure.ReplyTimedOut);
                      OnMessageReplyTimeoutEvent(new MessageEventArgs(currentSendTransaction));
                    }
                  }
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_KNOWN_DEVICE:
                  // Devices knows the own ID and 0. A block for any other ID is answered with an
                  // UnrecognizedDeviceId message built from its header. That answer is queued like
                  // any outgoing message, and the block is then dropped.
                  if (Devices.IsKnownDevice(newBlock.BlockHeader.DeviceID)) {
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_DUPLICATE;
                  } else {
                    logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.KNOWN_DEVICE: Device #" + newBlock.BlockHeader.DeviceID + "unknown");
                    var unknownDeviceTrans = new Alraro.Talranix.SecsLib.Data.Transaction.Transaction(0, this);
                    unknownDeviceTrans.AttachMessageHeader(newBlock.BlockHeader.GetBytes());
                    unknownDeviceTrans.AddSecondary(UnrecognizedDeviceId.Create(unknownDeviceTrans.MessageHeader));
                    logSecsII.Debug(unknownDeviceTrans.Secondary.ToShortString());
                    SendMessage(unknownDeviceTrans);
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BlOCK_ERROR;
                  }
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_DUPLICATE:
                  // A block that IsBlockDuplicate matches against the last assembled message is
                  // logged and dropped.
                  if (newBlock.IsBlockDuplicate(blockMessage)) {
                    lock (this) {
                      logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.DUPLICATE: Block duplicate");
                    }
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;
                  } else {
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_EXPECTED_BLOCK;
                  }

                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_EXPECTED_BLOCK:
                  // A block is expected when its header matches an awaited header in
                  // e4Transactions: either the first block of a reply to our open primary, or the
                  // next block of a multi-block message. Any other block can only be the first
                  // block of a new primary.
                  if (IsExpectedBlock(newBlock)) {
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_SECONDARY;
                  } else {
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_PRIMARY;
                  }

                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_PRIMARY:
                  // An unexpected block that is a secondary, such as a reply arriving after its
                  // timeout removed the entry, is logged and dropped.
                  if (newBlock.IsPrimary) {
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_FIRST_BLOCK_PRIMARY;
                  } else {
                    logSecsI.Error("New block is not expecetd and is also no part of a primary message");
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BlOCK_ERROR;
                  }

                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_FIRST_BLOCK_PRIMARY:
                  // A first block starts a fresh blockMessage, discarding the previous one. An
                  // unexpected later block of a primary is dropped.
                  if (newBlock.IsFirstBlock) {
                    blockMessage = new BlockMessage();
                    blockMessage.Add(newBlock);
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_LAST_BLOCK;
                  } else {
                    logSecsI.Error("New block was not expected and was also not the first block of a message");
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BlOCK_ERROR;
                  }

                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_SECONDARY:
                  // An expected block that is not a secondary is the next block of a primary being
                  // received; it stops the inter-block timer and is appended.
                  if (newBlock.IsSecondary) {
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_FIRST_BLOCK_SECONDARY;
                  } else { //Next block of primary message
                    Timers.interBlockTimerSet = false;
                    blockMessage.Add(newBlock);
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_LAST_BLOCK;
                  }
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_FIRST_BLOCK_SECONDARY:
                  // The first block of a reply makes its system bytes the current key and stops
                  // the reply timer. The lookup relies on the entry being keyed by the same value,
                  // which holds because SendLoop uses the transaction id both as key and as system
                  // bytes. A later block of a multi-block reply only stops the inter-block timer.
                  if (newBlock.IsFirstBlock) {
                    currentTransactionId = (int)newBlock.BlockHeader.SystemBytes;
                    e4Transactions[currentTransactionId].CancelReplyTimer();
                    blockMessage = new BlockMessage();
                  } else { //Next block of primary message
                    Timers.interBlockTimerSet = false;
                  }
                  blockMessage.Add(newBlock);
                  currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_LAST_BLOCK;
                  break;

                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_LAST_BLOCK:
                  // Trace for a primary in three blocks with system bytes X. Block 1 is
                  // unexpected, primary and first, so blockMessage starts; it is not last, so the
                  // inter-block timer starts and e4Transactions[X] expects block 2. Block 2
                  // matches, is appended, and the expectation moves to block 3. Block 3 is last,
                  // so it reaches IS_W_BIT_SET and MessageReceived, whose finally removes X.
                  if (newBlock.IsPrimary) {
                    if (newBlock.IsLastBlock) {
                      logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.LAST_BLOCK: Primary message complete");
                      currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_W_BIT_SET;
                    } else {
                      logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.LAST_BLOCK: Primary message. Wait for next block");
                      Timers.ResetInterBlockTimer();
                      Timers.interBlockTimerSet = true;
                      // This records the header the next block must carry: same system bytes and
                      // the block number plus one. A primary has no entry of ours, so it gets one
                      // under its own system bytes; an open request's expected header is kept.
                      currentTransactionId = (int)newBlock.BlockHeader.SystemBytes;
                      // While this entry exists, SendLoop starts no new send.
                      e4Transactions[currentTransactionId] = new E4Transaction(GetNextBlockHeader(), null);
                      currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;
                    }
                  } else {
                    if (newBlock.IsLastBlock) {
                      logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.LAST_BLOCK: Secondary message complete");
                      MessageReceived();
                      currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;
                    } else {
                      logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.LAST_BLOCK: Secondary message. Wait for next block.");
                      Timers.ResetInterBlockTimer();
                      Timers.interBlockTimerSet = true;
                      // The entry made for our primary is reused: its expected header becomes the
                      // next block of the reply.
                      e4Transactions[currentTransactionId].SetExpectedBlockHeader(GetNextBlockHeader());
                      currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;
                    }
                  }

                  break;

                // Both branches lead back to BLOCK_RECEIVED, and the message is delivered either
                // way; no reply to a W-bit primary is built in this class.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.IS_W_BIT_SET:
                  if (newBlock.BlockHeader.WBit == true) {
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;
                  } else {
                    currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;
                  }
                  MessageReceived();
                  break;

                // Drops newBlock and returns to taking blocks; blockMessage keeps whatever it
                // held.
                case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BlOCK_ERROR:
                  logSecsI.Debug("STATE_TRANSACTION_BLOCK_RECEIVE.BlOCK_ERROR");
                  currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;
                  break;
              }

              break;
              #endregion

              #region STATE_TRANSACTION.MESSAGE_SEND
            case Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION.MESSAGE_SEND:
              // One pass per block. The handle is reset before SendRequest is raised, so an
              // earlier Set cannot release the wait early. This thread then blocks until
              // ProcessBtp reports that the block was ACKed or the send failed, and the index
              // moves to the next pair.
              if (indexByteMessage < byteMessage.Count) {
                whTransactionThread.Reset();
                CurrentStateParameters.SendRequest = true;
                whTransactionThread.WaitOne();
                // After a failure the state is already BLOCK_RECEIVE, so this increment is the
                // last step taken for that message.
                indexByteMessage += 2;
              } else {
                logSecsI.Debug("STATE_TRANSACTION.MESSAGE_SEND: Message sent");
              
                // All blocks are ACKed. An open primary now starts its reply timer, which
                // BLOCK_RECEIVED compares against ReplyTO.
                if (currentSendTransaction.IsOpen) {
                  int curTransId = (int)currentSendTransaction.TransactionId.TransactionId;
                  if (e4Transactions.ContainsKey(curTransId)) {
                    e4Transactions[curTransId].ResetReplyTimer();
                    e4Transactions[curTransId].SetReplyTimer();
                  }
                }
                OnSendMessageCompleteEvent(new MessageEventArgs(currentSendTransaction));
                lastMessageSent = true;
                // SendLoop is woken 10 ms later to take the next queued transaction.
                DelayEventHandleSet(newMsg, 10);
                currenState_TRANSACTION = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION.BLOCK_RECEIVE;
                currentState_TRANSACTION_BLOCK_RECEIVE = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION_BLOCK_RECEIVE.BLOCK_RECEIVED;
              }
              break;
              #endregion
          }

          Thread.Sleep(1);
        } catch (Exception e4) {
          logSecsI.Error(e4.ToString());
        }
      } while (bThreadTransactionStop == false);
    }

    /// <summary>
    /// Starts a new thread on each call that sleeps for delay milliseconds and then sets handle, so
    /// the caller does not wait.
    /// </summary>
    public void DelayEventHandleSet(EventWaitHandle handle, int delay) {
      new Thread(() => {
        Thread.Sleep(delay);
        handle.Set();
      }).Start();
    }

    /// <summary>
    /// Runs on its own thread from InitThreads until bThreadTransactionStop is raised. It takes a
    /// transaction only when all of these hold: the queue is non-empty, the last send finished,
    /// ProcessTransaction is not sending, ProcessBtp is idle, and no block or reply is awaited.
    /// Otherwise it waits for newMsg or 200 ms and checks again.
    /// </summary>
    void SendLoop() {
      while (bThreadTransactionStop == false) {

        // The locks are taken in the order sendQueue, then this; SendMessage takes only sendQueue.
        lock (sendQueue) {
          //If last message was sent and there are no systembytes expected and no sending is done
          //get next message and send it to the transmission sublayer
          if (sendQueue.Count > 0 && lastMessageSent == true && currenState_TRANSACTION != Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION.MESSAGE_SEND &&
            currentState_Btp == Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_BTP.IDLE &&
            e4Transactions.Count == 0) {
            var nextTransaction = sendQueue.Dequeue();
            // A null entry is dequeued and skipped.
            if (nextTransaction != null) {
              lock (this) {
                byteMessage = MakeByteMessage(nextTransaction);
                indexByteMessage = 0;

                // An open transaction expects a reply. It is registered in openTransaction and
                // gets an e4Transactions entry whose expected header comes from
                // GetFirstBlockHeader. Dictionary.Add throws ArgumentException if an entry with
                // the same id is still present.
                if (nextTransaction.IsOpen) {
                  logSecsII.Info(string.Format("Send open (0x{0:x8})-> {1}", nextTransaction.TransactionId.TransactionId, nextTransaction.Primary.ToString()));
                  openTransaction.Add(nextTransaction.TransactionId.TransactionId, nextTransaction);
                  currentTransactionId = (int)nextTransaction.TransactionId.TransactionId;
                  e4Transactions.Add((int)nextTransaction.TransactionId.TransactionId, new E4Transaction(GetFirstBlockHeader(nextTransaction), nextTransaction));
                  logSecsI.Info("e4 Added " + nextTransaction.TransactionId.TransactionId.ToString("x8"));
                } else {
                  logSecsII.Info(string.Format("Send close (0x{0:x8})-> {1}", nextTransaction.TransactionId.TransactionId, nextTransaction.Secondary.ToString()));
                }

                lastMessageSent = false;
                // Each transaction starts with a fresh retry count for TRIES.
                CurrentStateParameters.Tries = 0;
                currentSendTransaction = nextTransaction;
                logSecsI.Info("currentSendTrans " + currentSendTransaction.TransactionId.TransactionId.ToString("x8"));
                // Switching the state hands the prepared blocks to ProcessTransaction's
                // MESSAGE_SEND step.
                currenState_TRANSACTION = Alraro.Talranix.SecsLib.Communication.Secs1.Enums.STATE_TRANSACTION.MESSAGE_SEND;
              }
            }
          }
        }
        // WaitOne returns early when newMsg is set, otherwise after 200 ms.
        newMsg.WaitOne(200, false);
      }
    }

    /// <summary>
    /// Opens the serial port
    /// </summary>
    void OpenSerialPort() {
      // No hardware handshake is used. If Open throws, the message goes only to the console,
      // comEnabled stays false and ConnectEvent is not raised; EnableCommunication still starts
      // the threads afterwards.
      try {
        serial.Handshake = Handshake.None;
        serial.Open();
        comEnabled = true;
        OnConnectEvent(EventArgs.Empty);
      }
      catch (Exception ex) {
        Console.WriteLine(ex.Message);
      }
    }

    /// <summary>
    /// Thread which reads the desired COM port and adds each byte to a ReceiveFifo object
    /// </summary>
    void ReceiveThread() {
      // ReadByte blocks until a byte arrives, so each pass adds one byte while the port is open.
      // When the port is not open, the loop spins every 1 ms with comEnabled cleared. The try
      // encloses the loop, so any exception, including one from ReadByte, ends this thread without
      // a log entry.
      try {
        do {
          if (serial.IsOpen) {
            receiveFifo.AddByte((byte)serial.ReadByte());
          } else {
            comEnabled = false;
          }          
          
          // dataReceivedEvent follows whether the FIFO currently holds data.
          if (receiveFifo.IsByte())
            dataReceivedEvent.Set();
          else
            dataReceivedEvent.Reset();

          Thread.Sleep(1);
        } while (bThreadReceiveStop == false);
      } catch { }
       
    }

    /// <summary>
    /// Init threads for block transfer protocol layer, receive routine and transaction routine
    /// </summary>

    void InitThreads() {
      // Starts the transaction and BTP threads before the reader, plus a separate SendLoop thread
      // that is not kept in any field. The Thread objects are created once in the constructor, and
      // a Thread can be started only once.
      threadTransaction.Start();
      threadBtp.Start();
      threadReceive.Start();
      new Thread(new ThreadStart(SendLoop)).Start();
    }

    /// <summary>
    /// Sends the given handshake code
    /// </summary>
    /// <param name="handshakeCode">The handshake code (Enq, Eot, Ack, Nak)</param>   
    void SendHandshakeCode(byte handshakeCode) {
      // The code is written alone, as a single byte.
      byte[] b = new byte[1];
      b[0] = handshakeCode;
      Send(b, 0, 1);
    }

    /// <summary>
    /// Sends a byte array with given parameters from the serial port via COM*
    /// </summary>
    /// <param name="data">The byte array to send</param>
    /// <param name="offset">The offset in the according byte array</param>
    /// <param name="count">The number of bytes to send</param>   
    void Send(byte[] data, int offset, int count) {
      // Write failures are logged and swallowed, and a closed port only clears comEnabled. Callers
      // get no result, so ProcessBtp notices trouble only through a missing answer and its
      // timeouts.
      if (serial.IsOpen) {
        try {
          serial.Write(data, offset, count);
        } catch (Exception ex) {
          logSecsI.Debug(ex.Message);
        }
      } else {
        logSecsI.Debug("SEND: Serial Port is not open");
        comEnabled = false;
      }
    }

    /// <summary>
    /// Compares two bytes
    /// </summary>
    /// <param name="byte1">bytevalue 1</param>
    /// <param name="byte2">bytevalue 2</param>
    /// <returns>True if both bytes are equal</returns>    
    bool CompareBytes(byte byte1, byte byte2) {
      // The XOR of two bytes is zero exactly when they are equal.
      if ((byte1 ^ byte2) == 0) {
        return true;
      } else {
        return false;
      }

    }

    /// <summary>
    /// Checks whether the byte is a valid length byte
    /// </summary>
    /// <param name="value">The length byte</param>
    /// <returns>True if the byte is greater than 9 and smaller than 255</returns>
    bool IsValidLengthByte(byte value) {
      // 10 is a bare header and 254 the most a block may carry. This matches MakeByteMessage's
      // largest block of 10 header plus 244 data bytes.
      if ((uint)(value) >= 10 && (uint)(value) <= 254) {
        return true;
      } else {
        return false;
      }
    }

    /// <summary>
    /// Checks whether the message is valid and calls the callback afterwards
    /// </summary>
    void MessageReceived() {
      // Rebuilds the item bytes by joining the data of every block in order, leaving the headers
      // out; a header-only message gives null item bytes. Parsing uses the IsHost setting: a host
      // reads messages as equipment-to-host, otherwise as host-to-equipment. This runs on the
      // transaction thread, and the event handlers run there too.
      byte stream = 0, function = 0;

      try {
        stream = blockMessage.GetBlock(0).BlockHeader.Stream;
        function = blockMessage.GetBlock(0).BlockHeader.Function;
        //reconstitute byte array out of blockmessage
        List<byte> items = new List<byte>();
        for (int i = 0; i < blockMessage.Count; i++) {
          items.AddRange(blockMessage.GetBlock(i).Data.ToArray());
        }
        byte[] itembytes;
        if (items.Count > 0) { itembytes = items.ToArray(); }
        else { itembytes = null; }

        Message msg = Message.Parse(blockMessage.GetBlock(0).BlockHeader.Stream, blockMessage.GetBlock(0).BlockHeader.Function, itembytes,
          Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? MessageDirection.EquipmentToHost : MessageDirection.HostToEquipment);

        logSecsII.Info(string.Format("Recv (0x{0:x8}) <- {1}", blockMessage.GetBlock(0).BlockHeader.SystemBytes, msg.ToString()));

        Alraro.Talranix.SecsLib.Data.Transaction.Transaction trans;

        // A secondary whose transaction id matches a sent primary completes that transaction and
        // is removed from openTransaction. Any other message, including a secondary with no match,
        // becomes a new transaction carrying the received header and system bytes.
        if (msg.IsSecondary && openTransaction.ContainsKey(blockMessage.GetBlock(0).BlockHeader.TransactionId)) {
          //Its a secondary so we should find the association
          trans = openTransaction[blockMessage.GetBlock(0).BlockHeader.TransactionId];
          openTransaction.Remove(blockMessage.GetBlock(0).BlockHeader.TransactionId);
          trans.AddSecondary(msg);
        } else {
          trans = new Alraro.Talranix.SecsLib.Data.Transaction.Transaction(0, msg, new TransactionItem(blockMessage.GetBlock(0).BlockHeader.SystemBytes));
          trans.AttachMessageHeader(blockMessage.GetBlock(0).BlockHeader.GetBytes());
        }

        // A message for device 0 passes the Devices check, but unless deviceId is 0 as well, it is
        // answered here with UnrecognizedDeviceId when IgnoreDeviceID is false. The received event
        // is raised afterwards either way.
        if (IgnoreDeviceID==false && blockMessage.GetBlock(0).BlockHeader.DeviceID != deviceId) {
          trans.AddSecondary(UnrecognizedDeviceId.Create(trans.MessageHeader));
          SendMessage(trans);
        }

        MessageEventArgs e = new MessageEventArgs(trans);

        OnMessageReceivedEvent(e);
      } catch (Exception e2) {

        logSecsI.Error(string.Format("Received invalid message S{0}F{1}", stream, function));
        logSecsI.Error(e2.Message);
        logSecsI.Error(e2.StackTrace);

        // A parse failure is reported through MessageErrorEvent with a transaction that holds only
        // the received header.
        var msg = new Alraro.Talranix.SecsLib.Data.Transaction.Transaction(0, this);
        msg.AttachMessageHeader(blockMessage.GetBlock(0).BlockHeader.GetBytes());

        MessageEventArgs e = new MessageEventArgs(msg);

        OnMessageErrorEvent(e);
      } finally {
        // Whether or not the message parsed, the current awaited entry, if any, is removed here,
        // so SendLoop may send again.
        if (currentTransactionId != -1) {
          e4Transactions.Remove(currentTransactionId);
          logSecsI.Info("e4 Removed " + currentTransactionId.ToString("x8"));
          currentTransactionId = -1;
        }
      }
    }

    /// <summary>
    /// Get the next received byte from the ReceiveData
    /// </summary>
    void GetByte() {
      // If the FIFO is empty, this waits for data with no timeout. The state machine calls it only
      // after a timed WaitForData succeeded, so there it returns at once.
      if (receiveFifo.IsByte() == false) {
        receiveFifo.WaitForData();
      }

      receivedByte = receiveFifo.ReceivedByte();
    }

    /// <summary>
    /// Checks whether the incoming messages is expected or not
    /// </summary>
    /// <param name="newBlock">A received block</param>
    /// <returns>A bool wether the message is expected or not</returns>
    bool IsExpectedBlock(Block newBlock) {
      // Scans every awaited header and counts any match, so a block is not tied to
      // currentTransactionId here.
      Dictionary<int, E4Transaction>.ValueCollection et = e4Transactions.Values;
      if (et == null) return false;
      foreach (E4Transaction et2 in et) {
        if (et2.ExpectedBlockHeader.Compare(newBlock.BlockHeader)) { return true; }
      }

      return false;
    }

    /// <summary>
    /// Creates a bytearray object for the sent message
    /// </summary>
    /// <param name="transaction">The transaction holding the message</param>
    /// <returns>The bytearray object of the message</returns>
    System.Collections.ArrayList MakeByteMessage(Alraro.Talranix.SecsLib.Data.Transaction.Transaction transaction) {
      // Cuts the message into wire blocks: each is a byte[] of length byte, 10 header bytes, up to
      // 244 data bytes and a 2-byte checksum, added to the list together with its length as int.
      // There are three cases. No item gives one header-only block of 13 bytes; fewer than 244
      // data bytes give one block; 244 or more are split into 244-byte blocks with the E bit only
      // on the last. The first block's header is attached to open transactions.
      int deviceID = deviceId;

      BlockHeader blockHeader;
      System.Collections.ArrayList byteMessage = new System.Collections.ArrayList();

      Message message;
      // An open transaction sends its primary, a closed one its secondary.
      if (transaction.IsOpen) {
        message = transaction.Primary;
      } else {
        message = transaction.Secondary;
      }

      //We assume here that the transactionId == systembyte of the first block. 
      //It might differ but in most cases it isnt
      uint systemBytes = transaction.TransactionId.TransactionId;

      // W is taken from IsPrimary, and R is set in every header built here.
      if (message.Item == null) {
        blockHeader = GetManualBlockHeader(message.Stream, message.Function, message.IsPrimary, true, true, deviceID, 1, systemBytes);
        if (transaction.IsOpen) {
          transaction.AttachMessageHeader(blockHeader.GetBytes());
        }

        //no item, so return just one block. This prevents invalid telegram types from being sent
        byte[] dataBlock = new byte[1 + blockHeader.Count + 2];
        int length = blockHeader.Count;
        dataBlock[0] = (byte)length;
        int i = 0;

        for (; i < 10; i++) {
          dataBlock[i + 1] = blockHeader.Get(i);
        }

        // The checksum is the 16-bit sum of header and data bytes, high byte first; only the low
        // 16 bits survive the byte casts. For example, a byte sum of 0x0523 gives 0x05 and then
        // 0x23.
        uint checkSum = Sum(blockHeader.GetBytes(), 0, 10);
        dataBlock[11] = (byte)(checkSum >> 8);
        dataBlock[12] = (byte)(checkSum & 0x00ff);
        byteMessage.Add(dataBlock);
        byteMessage.Add(length);
        return byteMessage;
      }

      byte[] systemData = message.Item.ToBinary();

      // Up to 243 data bytes fit in one block with length 10 + n and an array of 1 + 10 + n + 2
      // bytes, so 100 data bytes give length 110 and a 113-byte array.
      if (systemData.Length < 244) {
        blockHeader = GetManualBlockHeader(message.Stream, message.Function, message.IsPrimary, true, true, deviceID, 1, systemBytes);
        if (transaction.IsOpen) {
          transaction.AttachMessageHeader(blockHeader.GetBytes());
        }

        byte[] dataBlock = new byte[1 + blockHeader.Count + systemData.Length + 2];
        int length = blockHeader.Count + systemData.Length;
        dataBlock[0] = (byte)length;
        int i = 0;

        for (; i < 10; i++) {
          dataBlock[i + 1] = blockHeader.Get(i);
        }

        i = 0;
        for (; i < systemData.Length; i++) {
          dataBlock[i + 11] = systemData[i];
        }

        uint checkSum = Sum(blockHeader.GetBytes(), 0, 10) + Sum(systemData, 0, systemData.Length);
        dataBlock[systemData.Length + 11] = (byte)(checkSum >> 8);
        dataBlock[systemData.Length + 12] = (byte)(checkSum & 0x00ff);
        byteMessage.Add(dataBlock);
        byteMessage.Add(length);
      } else {

        uint blockCount = 1;
        int iSysByte = 0, j;

        // Trace for 600 data bytes: blocks 1 and 2 take 244 bytes each (length 254, 257-byte
        // array, E clear), and block 3 takes the remaining 112 (length 122, 125-byte array, E
        // set). Exactly 244 bytes also land here and give a single block of length 254 with E set.
        while (systemData.Length - iSysByte > 0) {
          int length = 10;
          byte[] dataBlockActive;
          if (systemData.Length - iSysByte <= 244) {
            blockHeader = GetManualBlockHeader(message.Stream, message.Function, message.IsPrimary, true, true, deviceID, blockCount++, systemBytes);

            dataBlockActive = new byte[1 + blockHeader.Count + systemData.Length - iSysByte + 2];
            length += systemData.Length - iSysByte;
          } else {
            blockHeader = GetManualBlockHeader(message.Stream, message.Function, message.IsPrimary, false, true, deviceID, blockCount++, systemBytes);

            dataBlockActive = new byte[1 + blockHeader.Count + 244 + 2];
            length += 244;
          }

          // blockCount has already been post-incremented, so 2 means the header just built is
          // block 1's.
          if (transaction.IsOpen && blockCount == 2) {
            transaction.AttachMessageHeader(blockHeader.GetBytes());
          }

          uint checksum = Sum(blockHeader.GetBytes(), 0, 10);

          dataBlockActive[0] = (byte)length;

          j = 0;
          for (; j < 10; j++) {
            dataBlockActive[j + 1] = blockHeader.Get(j);
          }

          j = 0;
          // Copies up to 244 bytes and adds each one to the checksum, which started as the header
          // sum.
          for (; iSysByte < systemData.Length && j < 244; j++, iSysByte++) {
            dataBlockActive[j + 11] = systemData[iSysByte];
            checksum += systemData[iSysByte];
          }
          // A short last block puts the checksum right after its data. A full block uses positions
          // 255 and 256, the last two of its 257 bytes.
          if (j < 244)
          {
            int ii = j + 11;
            int jj = ii + 1;
            dataBlockActive[ii] = (byte)(checksum >> 8);
            dataBlockActive[jj] = (byte)(checksum & 0x00ff);
          }
          else
          {
            dataBlockActive[255] = (byte)(checksum >> 8);
            dataBlockActive[256] = (byte)(checksum & 0x00ff);
          }

          byteMessage.Add(dataBlockActive);
          byteMessage.Add(length);
        }
      }

      return byteMessage;
    }

    /// <summary>
    /// Creates a checksum from a byte array
    /// </summary>
    /// <param name="array">The byte array to be summated</param>
    /// <param name="beginIndex">Start index of the calculation</param>
    /// <param name="count">Number of bytes to be added</param>
    /// <returns>The sum of the bytes</returns>
    uint Sum(byte[] array, int beginIndex, int count) {
      // count works as an exclusive end index. Every call here passes beginIndex 0, where the end
      // index equals the number of bytes summed.
      uint sum = 0;
      int i = beginIndex;
     
      while (i < count) {
        sum += array[i++];
      }
      return sum;
      }

    /// <summary>
    /// Creates a manual block header
    /// </summary>
    /// <param name="stream">The stream</param>
    /// <param name="function">The function</param>
    /// <param name="W">W-Bit</param>
    /// <param name="E">E-Bit</param>
    /// <param name="R">R-Bit</param>
    /// <param name="deviceID">The device ID</param>
    /// <param name="blockNr">The block no.</param>
    /// <param name="systemBytes">The system bytes</param>
    /// <returns>The generated block header</returns>
    BlockHeader GetManualBlockHeader(byte stream, byte function, bool W, bool E, bool R, int deviceID, uint blockNr, uint systemBytes) {
      // Byte 0 holds the R bit plus the device ID high bits, byte 1 the device ID low bits, byte 2
      // the W bit plus stream, byte 3 the function, byte 4 the E bit plus block number high bits,
      // byte 5 the block number low bits, and bytes 6 to 9 the system bytes, most significant
      // first. Each flag is added as bit 7, so the value beneath it must leave bit 7 clear.
      // Example: device 1, S1F1, W, E and R set, block 1 and system bytes 5 give 80 01 81 01 80 01
      // 00 00 00 05 in hex.
      byte[] header = new byte[10];

      header[0] = (byte)(deviceID >> 8);
      if (R)
        header[0] = (byte)((header[0]) + (1 << 7));

      header[1] = (byte)(deviceID & 0b11111111);

      header[2] = stream;
      if (W) {
        header[2] = (byte)((header[2]) + (1 << 7));
      }

      header[3] = function;

      header[4] = (byte)(blockNr >> 8);
      if (E)
        header[4] = (byte)((header[4]) + (1 << 7));

      header[5] = (byte)(blockNr & 0b11111111);

      header[6] = (byte)(systemBytes >> 24);
      header[7] = (byte)(systemBytes >> 16);
      header[8] = (byte)(systemBytes >> 8);
      header[9] = (byte)(systemBytes & 0b11111111);

      return new BlockHeader(header);
    }

    /// <summary>
    /// Expected header for the first block of the reply to an open primary: the primary's stream
    /// and function, block 1, the transaction id as system bytes, W and E clear and R set.
    /// BlockHeader.Compare decides which of these fields must match.
    /// </summary>
    BlockHeader GetFirstBlockHeader(Alraro.Talranix.SecsLib.Data.Transaction.Transaction transaction) {
      return GetManualBlockHeader(transaction.Primary.Stream, transaction.Primary.Function, false, false, true, deviceId, 1, transaction.TransactionId.TransactionId);
    }

    /// <summary>
    /// Copies newBlock's header with the block number raised by one, so it must be called while
    /// newBlock is the block just classified. For example, block 2 with system bytes X yields the
    /// header expected for block 3 of X.
    /// </summary>
    BlockHeader GetNextBlockHeader() {
      //has to be an R-Block
      return GetManualBlockHeader(
        newBlock.BlockHeader.Stream,
        newBlock.BlockHeader.Function,
        newBlock.BlockHeader.WBit,
        newBlock.BlockHeader.EBit,
        newBlock.BlockHeader.RBit,
        (int)newBlock.BlockHeader.DeviceID,
        newBlock.BlockHeader.BlockNr + 1,
        newBlock.BlockHeader.SystemBytes);
    }

    #region Events

    /// <summary>
    /// These are raised synchronously on the worker thread that detects the event: mostly the
    /// transaction thread, and the BTP thread for a send that failed its retries. A slow handler
    /// holds up that state machine.
    /// </summary>
    public event EventHandler<MessageEventArgs> MessageReceivedEvent;
    public event EventHandler<MessageEventArgs> MessageReplyTimeoutEvent;
    public event EventHandler<MessageEventArgs> SendMessageCompleteEvent;
    public event EventHandler<MessageEventArgs> MessageErrorEvent;

    public event EventHandler DisconnectEvent;
    /// <summary>
    /// Raised from OpenSerialPort, on the thread that calls EnableCommunication.
    /// </summary>
    public event EventHandler ConnectEvent;

    /// <summary>
    /// Each raiser invokes the delegate only when at least one handler is attached.
    /// </summary>
    protected virtual void OnMessageReceivedEvent(MessageEventArgs e) {
      if (MessageReceivedEvent != null) {
        MessageReceivedEvent(this, e);
      }
    }
    protected virtual void OnMessageReplyTimeoutEvent(MessageEventArgs e) {
      if (MessageReplyTimeoutEvent != null) {
        MessageReplyTimeoutEvent(this, e);
      }
    }
    protected virtual void OnSendMessageCompleteEvent(MessageEventArgs e) {
      if (SendMessageCompleteEvent != null) {
        SendMessageCompleteEvent(this, e);
      }
    }
    protected virtual void OnMessageErrorEvent(MessageEventArgs e) {
      if (MessageErrorEvent != null) {
        MessageErrorEvent(this, e);
      }
    }

    protected virtual void OnDisconnectEvent(EventArgs e) {
      if (DisconnectEvent != null) {
        DisconnectEvent(this, e);
      }
    }

    protected virtual void OnConnectEvent(EventArgs e) {
      if (ConnectEvent != null) {
        ConnectEvent(this, e);
      }
    }

    #endregion

    #region Functions

    /// <summary>
    /// Enqueues under the sendQueue lock and wakes SendLoop; the transaction goes out later, in
    /// queue order, once the link is free. It is also used internally to answer unknown device IDs.
    /// </summary>
    public void SendMessage(Alraro.Talranix.SecsLib.Data.Transaction.Transaction transaction) {
      lock (sendQueue) {
        sendQueue.Enqueue(transaction);
      }
      newMsg.Set();
    }

    public TransactionItem CreateTransactionItem() {
      // Post-increment, so the first item gets 0, the next 1, and so on.
      return new TransactionItem(transactionId++);
    }

    public void DisableCommunication() {
      // Same as Dispose: stops the threads and disposes the port.
      this.Dispose();
    }

    public void EnableCommunication() {
      // Opens the port and then starts the threads; the threads start even if opening failed.
      OpenSerialPort();
      InitThreads();
    }

    public bool IsConnectionEnabled() {
      // True after a successful open, until a thread finds the port closed.
      return comEnabled;
    }

    public string ConnectionString()
    {
        // The port name built in the constructor, for example COM3.
        return serial.PortName;
    }

    #endregion
  }
}
