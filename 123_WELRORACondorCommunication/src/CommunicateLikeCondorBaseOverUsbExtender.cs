/*
 * Drives a bus of Condor-style nodes through a USB-to-digital-IO converter by sending short
 * command frames with UsbCommunicator.WriteFile and parsing the bytes it returns. Public calls
 * build a frame, set the converter's handshake timeout for the target node when needed, and send
 * it through SendCommand. SendCommand retries according to the status that
 * UpdateCommunicationStatus reads back. Replies that carry data are split into eight data bytes
 * plus a trailing status byte. That status is stored in channelStatus and compared with
 * _previousStatus by BaseCondorCommunication.AnalyzeStatusChanges. The constructor must first put
 * the converter in the idle state and load the default timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using WELRORA.CommunicationsManaged;
using WELRORA.CondorCommunicationShared;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorCommunication
{
    /// <summary>
    /// Implements the Condor-style communication interfaces on top of one UsbCommunicator. Every
    /// frame's first byte is a Command value, and all USB traffic is serialised on the static
    /// syncObject.
    /// </summary>
    public class CommunicateLikeCondorBaseOverUsbExtender : ICommunicateLikeCondorBase, ICommunicateLikeCondorForClarion, IDisposable
    {
        #region declarations
        /// <summary>
        /// The lock is static, so all instances in the process share it and only one frame is on
        /// the wire at a time. Monitor locks are reentrant, which lets public methods hold it while
        /// calling SendCommand and SendCommandWithoutRetry, which lock it again.
        /// </summary>
        protected static readonly Object syncObject = new LockClass();
        class LockClass {}

        /// <summary>
        /// Answers longer than this many bytes are traced as a multi-line dump instead of on the
        /// same line as the "&lt;" marker.
        /// </summary>
        private const int c_nrofbytesperlinelogging = 16;

        private const int handshakeTimeOutGateWay = 2000;
        /// <summary>
        /// 65535 is the largest value that fits in the two timeout bytes
        /// PhysicalSetHandshakeTimeout sends (0xFF, 0xFF).
        /// </summary>
        private const int handshakeTimeOutBroadcast = 65535; // maximum for 2 byte counter => a broadcast is with the maximum handshake timeout

        /// <summary>
        /// Gates tracing of all traffic. The per-node switches below only add verbose tracing for
        /// frames sent to one specific node address in SendFull12ByteCommand.
        /// </summary>
        static TraceSwitch ts = new TraceSwitch("logCommunicationCondorUsbToDigIo", "");
        static TraceSwitch tsNode00 = new TraceSwitch("logCommunicationCondorNode0x00Gateway", "");
        static TraceSwitch tsNode20 = new TraceSwitch("logCommunicationCondorNode0x20Joystick", "");
        static TraceSwitch tsNode30 = new TraceSwitch("logCommunicationCondorNode0x30DualStageXY", "");
        static TraceSwitch tsNode31 = new TraceSwitch("logCommunicationCondorNode0x31DualStageZP", "");
        static TraceSwitch tsNode32 = new TraceSwitch("logCommunicationCondorNode0x32DualStageT", "");
        static TraceSwitch tsNode50 = new TraceSwitch("logCommunicationCondorNode0x50Adc", "");
        static TraceSwitch tsNode60 = new TraceSwitch("logCommunicationCondorNode0x60Head", "");

        /// <summary>
        /// The first byte of every frame sent to the converter. MayBeLogged and GetDecomposition
        /// switch on it, and unknown values cast to it print as plain numbers.
        /// </summary>
        public enum Command
        {
            CMD_GETCOMMUNICATIONSTATUS = 0x0B,
            CMD_SEND = 0x0C,
            CMD_SEND_CMD = 0x0D,
            CMD_RECEIVE = 0x0E,
            CMD_RECEIVE_CMD = 0x0F,
            CMD_STATUS = 0x10,
            CMD_OKAY = 0x11,
            CMD_SETSTATEIDLE = 0x12,
            CMD_SET_HANDSHAKE_TIMEOUT = 0x13,
            CMD_MULTIPLE_SEND_RECEIVE = 0x14,
            CMD_GENERIC_READREVISION = 0x16,
            CMD_GENERIC_RUNBOOTLOADER = 0xC8,
            CMD_GENERIC_RESET = 0xC9,
            CMD_INVALIDCOMMAND = 0xFF
        }
        /// <summary>
        /// Non-zero error codes in the first byte of the CMD_GETCOMMUNICATIONSTATUS reply. A value
        /// of 0 means success, and codes not listed here are treated as a plain failure without
        /// retry advice.
        /// </summary>
        enum Error
        {
            CondorNotConnected = 0x14,
            HandshakeATimeout = 0x15,
            HandshakeBTimeout = 0x16
        }

        #endregion declarations

        #region Constructors
        /// <summary>
        /// Opens the device and leaves the converter idle with the default handshake timeout.
        /// Failing to find the device is rethrown as NoUsbToDigitalIOConverterException, and any
        /// other exception propagates unchanged.
        /// </summary>
        public CommunicateLikeCondorBaseOverUsbExtender(string vendorId, string productId, string pipeName, string expectedDevice)
        {
            try
            {
                // Replaces the field initialiser value of 15000 with the configured default before
                // it is sent to the hardware.
                handshakeTimeOutDefault = Settings.Default.handshakeTimeOutDefault;
                System.Diagnostics.Trace.WriteLine(string.Format("CommunicateLikeCondorBaseOverUsbExtender set tracelevel to {0}", ts.Level.ToString()));

                byte[] serialNRHex;
                String deviceIdentifier;
                int siIPVersionNrOtherDevice;
                // The identifier, serial number and version returned through the out parameters
                // are not kept.
                usbCommunicator = new UsbCommunicator(vendorId, productId, pipeName, expectedDevice, null, out deviceIdentifier, out serialNRHex, out siIPVersionNrOtherDevice);
                System.Diagnostics.Trace.WriteLine("USB to Digital IO converter connected to PC");

                // Idle is set first so the timeout command that follows reaches a converter in a
                // known state. Because _lastHandshakeTimeoutset starts at -1, this first
                // SetHandshakeTimeout always sends the command.
                SetStateIdle();
                SetHandshakeTimeout(handshakeTimeOutDefault);
            }
            catch (CannotFindRequestedDeviceException expectedException)
            {
                System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException(expectedException));
                throw new NoUsbToDigitalIOConverterException("No USB to Digital IO converter connected to PC");
            }
        }
        #endregion

        #region Member variables
        private UsbCommunicator usbCommunicator;
        /// <summary>
        /// Only frames built by SendFull12ByteCommand use this flag. Send, SendReceive and
        /// MultipleSendReceive take their own flag as a parameter.
        /// </summary>
        bool checkTransmissionOfCmdParameters = false;

        /// <summary>
        /// Instance field rewritten under the lock on each SendFull12ByteCommand call, so it only
        /// describes the call in progress.
        /// </summary>
        bool logNow;

        /// <summary>
        /// Last status byte reported by the converter. It is updated by every reply that carries a
        /// status and is returned unchanged by Status() and Wait().
        /// </summary>
        EnCondorCommunicationStatus channelStatus;

        #endregion Member variables

        
        #region public methods


        /// <summary>
        /// This is an overload of BaseCondorCommunication.GetCommunicationStatus()
        /// </summary>
        public bool GetCommunicationStatus(out bool toolProtectionError)
        {
            // Sends CMD_STATUS, which must come back as exactly one byte.
            channelStatus = UpdateChannelStatus();
            // Bit 0x04 flags a remote tool protection error and is reported separately through the
            // out parameter.
            toolProtectionError = (((byte)(channelStatus) & 0x04) == 0x04);

            // Any set bit other than 0x04 counts as a failure. For example, status 0x04 returns
            // true with toolProtectionError set, while 0x06 returns false because bit 0x02 remains
            // after masking with 0xFB.
            if ((byte)channelStatus != 0x00 & (((byte)channelStatus & 0xFB)) != 0x00) // 4 masks the remote tool protection
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// This is an overload of BaseCondorCommunication.SendCommand()
        /// </summary>
        public void SendCommand(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, bool ignoreTimeouts)
        {
            // Sends a CMD_SEND frame with subnode 0, reads no answer, and then blocks in
            // WaitTillReady for up to five seconds.
            SendFull12ByteCommand(busAddress, nodeAddress, 0x00, command, sCommand, data, false, true, ignoreTimeouts);
        }


        /// <summary>
        /// This is an overload of BaseCondorCommunication.SendCommandGetAnswer()
        /// </summary>
        public byte[] SendCommandGetAnswer(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, bool ignoreTimeouts)
        {
            // Goes through a single-package CMD_MULTIPLE_SEND_RECEIVE frame with mask 0xFF,
            // timeout 0 and 0 handshake retries, and returns its eight data bytes.
            return SendFull12ByteCommand(busAddress, nodeAddress, 0x00, command, sCommand, data, true, true, ignoreTimeouts);
        }


        /// <summary>
        /// Sends a CMD_SEND frame without polling for completion. It then keeps the shared lock for
        /// lockTime so no other frame reaches the converter during that period.
        /// </summary>
        public void SendCommandNoWait(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, TimeSpan lockTime)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("SendCommandNoWait({0}, {1:X2}, {2:X2}, {3}, {4}, lockTime={5})",
                busAddress, nodeAddress, command, sCommand, Utils.byteArray2a(data), lockTime));

            lock (syncObject)
            {
                // wait is false, so WaitTillReady is skipped, and ignoreTimeouts is true for the
                // status analysis.
                SendFull12ByteCommand(busAddress, nodeAddress, 0x00, command, sCommand, data, false, false, true);

                // Wait
                Thread.Sleep(lockTime);
            }
        }

        /// <summary>
        /// Returns true if everything is okay
        /// </summary>
        public bool CommunicationOk()
        {
            // Sends CMD_OKAY and checks the reply against a fixed eight-byte pattern. A disconnect
            // or USB error gives false, while a reply that differs throws
            // UnreliableCommunicationException listing every mismatching byte.
            byte[] answer;

            lock (syncObject)
            {
                try
                {
                    // Send okay
                    answer = SendCommand(new byte[] { (byte)Command.CMD_OKAY }, true);
                }
                catch (CondorDisconnectedException expectedException)
                {
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException(expectedException));

                    return false;
                }
                catch (UsbCommunicationException expectedException)
                {
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException(expectedException));
                    try
                    {
                        bool retryAdvised;
                        // Reads the converter status after the failure so channelStatus and the
                        // trace reflect it. A CondorDisconnectedException raised there is
                        // swallowed because false is returned anyway.
                        UpdateCommunicationStatus(out retryAdvised);
                    }
                    catch (CondorDisconnectedException)
                    {
                    }
                    
                    return false;
                }
            }

            // Compare the answer with the data we should have received
            byte[] expectedData = new byte[] { 0xAB, 0x89, 0xEF, 0xCD, 0x23, 0x01, 0x67, 0x45 };
            // The answer is never null here, since SendCommand with getAnswer either returns a
            // non-empty array or throws. Only its first eight bytes are compared.
            bool someCommunicationErrorFound = false;
            StringBuilder mismatchBuilder = new StringBuilder();
            for (int i = 0; i < expectedData.Length; i++)
            {
                if (answer[i] != expectedData[i])
                {
                    // Every mismatch is collected before throwing, so the exception text shows all
                    // differing positions, for example "answer[2] = 0x00 != 0x..; ".
                    mismatchBuilder.AppendFormat("answer[{0}] = 0x{1:X2} != 0x{2:X2}; ", i, answer[i], expectedData[i]);
                    someCommunicationErrorFound = true;
                }
            }
            if (someCommunicationErrorFound)
            {
                throw new UnreliableCommunicationException(mismatchBuilder.ToString());
            }
            return true;
        }


        /// <summary>
        /// Takes effect for frames built after the call, because SendFull12ByteCommand reads the
        /// field each time it builds a frame.
        /// </summary>
        public void ChangeCommunicationParameters(bool checkTransmissionOfCmdParameters)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("ChangeCommunicationParameters({0})", checkTransmissionOfCmdParameters));

            this.checkTransmissionOfCmdParameters = checkTransmissionOfCmdParameters;
        }

        int handshakeTimeOutDefault = 15000;
        /// <summary>
        /// -1 never equals a requested tick count, so the first SetHandshakeTimeout always reaches
        /// the hardware.
        /// </summary>
        int _lastHandshakeTimeoutset = -1;

        /// <summary>
        /// Node address 0xFF is sent with the broadcast timeout of 65535 ticks, and every other
        /// node gets handshakeTimeOutDefault.
        /// </summary>
        private int GetHandshakeTimeOut(byte nodeAddress)
        {
            if (nodeAddress == 0xFF)
            {
                return handshakeTimeOutBroadcast;
            }
            else
            {

                return handshakeTimeOutDefault;               
            }
        }

        
        /// <summary>
        /// Sends one CMD_SEND frame with caller-supplied timeout, retry count and flags, then polls
        /// WaitTillProcessStatusIdle until the converter reports success. It throws on disconnect
        /// or after five seconds.
        /// </summary>
        public void Send(BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] data, byte timeOut, byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, bool updateStatus)
        {
            // Building the frame touches no shared state, so it is done before taking the lock.
            byte[] cmdArray = BuidCommandArray(Command.CMD_SEND, busAddress, nodeAddress, subAddress, command, "", data, timeOut, nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters, updateStatus);
           
            // Setting the timeout, sending and waiting all happen under one lock, so another
            // thread cannot change the converter's timeout or start a frame between these steps.
            lock (syncObject)
            {
                // note: this set the handshake timeout at the hardware level - needed for broadcast and gateway, optional for internal nodes
                SetHandshakeTimeout(GetHandshakeTimeOut(nodeAddress));

                // Send CMD
                byte[] answer = SendCommand(cmdArray, false);

                // Wait
                WaitTillProcessStatusIdle();
            }
        }

        /// <summary>
        /// Wait
        /// </summary>
        /// <returns>Returns processstatus or wait till communication process is ready (Idle!)</returns>
        public EnCondorCommunicationStatus Wait()
        {
            // Wait till process is ready
            WaitTillReady();
            
            return channelStatus;
        }


        /// <summary>
        /// Receive the 8 byte answer of the last send command or send command receive combination
        /// Mask is used to filter the 8 byte answer
        /// </summary>
        /// <param name="byteMask">Byte mask</param>
        /// <returns>Returns the 8 received data bytes</returns>
        public byte[] Receive(byte byteMask)
        {
            byte[] cmdArray = { (byte)Command.CMD_RECEIVE, byteMask };

            // Get answer
            byte[] answer = SendCommand(cmdArray, true);
            // Get the 8 data bytes
            byte[] data = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                data[i] = answer[i];
            }

            // Get processstatus
            channelStatus = (EnCondorCommunicationStatus)answer[answer.Length - 1];
            // The trailing true is the same flag that SendFull12ByteCommand fills from its
            // ignoreTimeouts argument.
            BaseCondorCommunication.AnalyzeStatusChanges(channelStatus, _previousStatus, ts.TraceVerbose, true);
            

            // Updated only after the analysis, so the next call compares against this reply.
            _previousStatus = channelStatus;

            // Return condor answer
            return data;
        }


        /// <summary>
        /// Status from the previous reply, used only to detect changes. It starts at the enum's
        /// zero value.
        /// </summary>
        EnCondorCommunicationStatus _previousStatus;
        /// <summary>
        /// Returns communication process status
        /// </summary>
        public EnCondorCommunicationStatus Status()
        {
            return channelStatus;
        }

        public bool Ok()
        {
            return CommunicationOk();
        }


        /// <summary>
        /// Builds a three-byte CMD_SEND_CMD frame and reads no answer.
        /// </summary>
        public void SendNibble(byte cmd, byte nibble)
        {
            // Build cmd array
            byte[] cmdArray = new byte[3];
            cmdArray[0] = (byte) Command.CMD_SEND_CMD;
            cmdArray[1] = cmd;
            // Only the low four bits are sent; for example, nibble 0x3A goes out as 0x0A.
            cmdArray[2] = (byte) (nibble & 0x0F);

            // Send cmd array
            SendCommand(cmdArray, false);
        }


        /// <summary>
        /// Same three-byte frame layout with CMD_RECEIVE_CMD. Only the first answer byte is
        /// returned.
        /// </summary>
        public byte ReceiveNibble(byte cmd, byte nibble)
        {
            // Build cmd array
            byte[] cmdArray = new byte[3];
            cmdArray[0] = (byte) Command.CMD_RECEIVE_CMD;
            cmdArray[1] = cmd;
            cmdArray[2] = (byte) (nibble & 0x0F);

            // Send cmd array
            byte[] answer = SendCommand(cmdArray, true);

            return answer[0];
        }


        /// <summary>
        /// This is an overload of ICommunicateLikeCondorBase.SendReceive()
        /// </summary>
        public byte[] SendReceive(byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] data, byte timeOut, byte byteMask, ref EnCondorCommunicationStatus status)
        {
            // A single attempt counter covers both kinds of failure handled below: a status with
            // bit 0x01 or 0x02 set, and a UsbCommunicationException.
            int nTries = 1;
            // Builds a single-package CMD_MULTIPLE_SEND_RECEIVE frame once; every attempt resends
            // the same bytes.
            byte[] cmdArray = BuildCommandArray(Command.CMD_MULTIPLE_SEND_RECEIVE, busAddress, nodeAddress, subAddress, command, "", data, byteMask, timeOut, nrORetriesOnHandshakeTimeOut,checkTransmissionOfCmdParameters); 

            while (true)
            {
            try
            {
                byte[] answer;
                // The lock is held only for setting the timeout and sending, so the 10 ms pauses
                // between attempts let other threads use the converter.
                lock (syncObject)
                {
                    SetHandshakeTimeout(GetHandshakeTimeOut(nodeAddress));
                    answer = SendCommand(cmdArray, true);
                }

                if (answer == null)
                {
                    throw new CondorDisconnectedException("No answer received. Maybe device driver problem.");
                }

                // Get 8 data bytes
                byte[] data8 = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    data8[i] = answer[i];
                }
                // Get last byte = processstatus
                channelStatus = status = (EnCondorCommunicationStatus)answer[8];
                BaseCondorCommunication.AnalyzeStatusChanges(channelStatus, _previousStatus, ts.TraceVerbose, true);

                _previousStatus = channelStatus;

                // Bits 0x01 and 0x02 are the bits UpdateCommunicationStatus treats as retry
                // advice. With nTries starting at 1, attempts 1 to 3 retry and the fourth such
                // status throws DeviceNotRespondingException.
                if ((((byte)(status)) & 2) == 2 || (((byte)(status)) & 1) == 1)
                {
                    string s = string.Format("busAddress = {0}, nodeAddress = 0x{1:X2}, command = 0x{2:X2}, status = {3}, nTries = {4}, nrORetriesOnHandshakeTimeOut = {5}", busAddress, nodeAddress, command, status, nTries, nrORetriesOnHandshakeTimeOut);
                    System.Diagnostics.Trace.WriteLine(s);

                    if (nTries++ > 3)
                    {
                        throw new DeviceNotRespondingException(s);
                    }
                    Thread.Sleep(10);
                    continue;
                }

                return data8;
            }
            catch (UsbCommunicationException expectedException)
            {
                string s = string.Format("busAddress = {0}, nodeAddress = 0x{1:X2}, command = 0x{2:X2}, nTries = {3}, nrORetriesOnHandshakeTimeOut = {4}", busAddress, nodeAddress, command, nTries, nrORetriesOnHandshakeTimeOut);
                System.Diagnostics.Trace.WriteLine(s);
                // Bus error
                
                    bool retryAdvised;
                    // This query may itself throw, for example CondorDisconnectedException, which
                    // leaves the loop immediately.
                    UpdateCommunicationStatus(out retryAdvised);

                    // The caller's retry count bounds USB failures. For example, with
                    // nrORetriesOnHandshakeTimeOut = 2, failures at nTries 1 and 2 retry and the
                    // third failure throws. With 0, the first failure throws.
                    if ((nTries++) > nrORetriesOnHandshakeTimeOut)
                    {
                        throw new CondorDisconnectedException(s);
                    }
            }
            Thread.Sleep(10);
            }
        }


        /// <summary>
        /// Sends up to several packages in one frame and writes each package's received data and
        /// status back into the array. If the answer length is not exactly nine bytes per package,
        /// the packages are left untouched and no exception is raised.
        /// </summary>
        public void MultipleSendReceive(byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, ManagedSendReceivePackage[] packages)
        {
            byte[] cmdArray = BuidCommandArray(Command.CMD_MULTIPLE_SEND_RECEIVE, packages, nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters);

            byte[] answer = SendCommand(cmdArray, true);
            if (answer != null && answer.Length == packages.Length * 9)
            {
                for (int p = 0; p < packages.Length; p++)
                {
                    // Get 8 data bytes of this package
                    byte[] data8 = new byte[8];
                    for (int i = 0; i < 8; i++)
                    {
                        // Package p occupies answer bytes 9p to 9p+8. For example, with two
                        // packages, package 1's data is at 9..16 and its status at 17.
                        data8[i] = answer[9 * p + i];
                    }

                    // Last byte of this package = processstatus
                    packages[p].status = channelStatus = (EnCondorCommunicationStatus)answer[9 * p + 8];
                    BaseCondorCommunication.AnalyzeStatusChanges(channelStatus, _previousStatus, ts.TraceVerbose, true);

                    _previousStatus = channelStatus;

                    packages[p].dataReceived = data8;
                }
            }
        }

        #endregion public methods


        #region IDispose Members

        /// <summary>
        /// Releases the USB connection created by the constructor.
        /// </summary>
        public void Dispose()
        {
            if (usbCommunicator != null)
            {
                usbCommunicator.Dispose();
            }
        }
        #endregion


        #region private methods


        /// <summary>
        /// Common path for SendCommand, SendCommandGetAnswer and SendCommandNoWait. With getAnswer
        /// it sends a single-package send/receive frame and returns eight data bytes. Otherwise it
        /// sends a CMD_SEND frame, optionally waits in WaitTillReady, and returns null.
        /// </summary>
        private byte[] SendFull12ByteCommand(BusAddress busAddress, byte nodeAddress, byte subNode, byte command, string sCommand,
            byte[] data, bool getAnswer, bool wait, bool ignoreTimeouts)
        {
            lock (syncObject)
            {
                // Per-node switches add tracing for only one node. For example, a frame to node
                // 0x31 is traced when tsNode31 is verbose even if the general switch ts is not.
                if ((tsNode00.TraceVerbose && nodeAddress == 0x00) ||
                    (tsNode20.TraceVerbose && nodeAddress == 0x20) ||
                    (tsNode30.TraceVerbose && nodeAddress == 0x30) ||
                    (tsNode31.TraceVerbose && nodeAddress == 0x31) ||
                    (tsNode32.TraceVerbose && nodeAddress == 0x32) ||
                    (tsNode50.TraceVerbose && nodeAddress == 0x50) ||
                    (tsNode60.TraceVerbose && nodeAddress == 0x60))
                {
                    logNow = true;
                }
                else
                {
                    logNow = false;
                }

                if (ts.TraceVerbose | logNow)
                {
                    System.Diagnostics.Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, " > 'bus={0}, node={1:X2}, subNode={2:X2}, cmd={3:X2} ({4}), data='{5}''", busAddress, nodeAddress, subNode, command, sCommand, Utils.byteArray2a(data)));
                }

                if (getAnswer)
                {
                    // Fixed frame parameters: mask 0xFF, timeout 0 and 0 handshake retries. Only
                    // the transmission check comes from the instance setting.
                    byte[] cmdArray = BuildCommandArray(Command.CMD_MULTIPLE_SEND_RECEIVE, busAddress, nodeAddress, subNode, command, sCommand, data, 0xFF, 0, 0, checkTransmissionOfCmdParameters); 

                    byte[] answerArrayTemp = SendCommand(cmdArray, true);

                    if (ts.TraceVerbose | logNow)
                    {
                        System.Diagnostics.Trace.WriteLine(Utils.Timestamp + " < '" + Utils.byteArray2a(answerArrayTemp) + "'");
                    }

                    // Data
                    byte[] data8 = new byte[8];
                    for (int i = 0; i < 8; i++)
                    {
                        data8[i] = answerArrayTemp[i];
                    }

                    // Process status
                    channelStatus = (EnCondorCommunicationStatus)answerArrayTemp[answerArrayTemp.Length - 1];
                    // Only this call passes the caller's ignoreTimeouts; the other status updates
                    // in this class pass true.
                    BaseCondorCommunication.AnalyzeStatusChanges(channelStatus, _previousStatus, ts.TraceVerbose, ignoreTimeouts);

                    _previousStatus = channelStatus;

                    return data8;
                }

                // The CMD_SEND frame uses timeout 0, 0 retries and updateStatus false.
                byte[] cmdArray1 = BuidCommandArray(Command.CMD_SEND, busAddress, nodeAddress, subNode, command, sCommand, data, 0x0, 0x0, checkTransmissionOfCmdParameters, false);
                SendCommand(cmdArray1, false);
                if (wait)
                {
                    WaitTillReady();
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a command and returns an answer = returned data
        /// </summary>
        private byte[] SendCommand(byte[] aCommand, bool getAnswer)
        {
            int nTries = 0;
            while (true)
            {
                byte[] answer = null;

                try
                {
                    answer = SendCommandWithoutRetry(aCommand, getAnswer);

                    // No answer received 
                    // Only for getAnswer commands
                    if (getAnswer && (answer == null || answer.Length == 0))
                    {
                        // The first frame byte is shown as its Command name in the trace.
                        CommunicateLikeCondorBaseOverUsbExtender.Command cmd = (CommunicateLikeCondorBaseOverUsbExtender.Command)aCommand[0];
                        
                        System.Diagnostics.Trace.WriteLine("No answer received after");
                        System.Diagnostics.Trace.WriteLine(string.Format("> {0} ({1})", cmd, Utils.byteArray2a(aCommand)));

                        BusAddress busAddress;
                        byte nodeAddress;
                        // Only CMD_MULTIPLE_SEND_RECEIVE frames are decomposed. For all others, s
                        // is null and the bus and node are reported as 0.
                        string s = GetDecomposition(aCommand, out busAddress, out nodeAddress);
                        if (s != null)
                        {
                            System.Diagnostics.Trace.WriteLine("Which can be decomposed as: ");
                            System.Diagnostics.Trace.WriteLine(s);
                            System.Diagnostics.Trace.WriteLine("");
                        }

                        string deviceId = string.Format("busAddress = {0}, nodeAddress = 0x{1:X2}, command = '{2}'", busAddress, nodeAddress, Utils.byteArray2a(aCommand));
 
                        bool retryAdvised;
                        UpdateCommunicationStatus(out retryAdvised);
                        if (retryAdvised)
                        {
                            System.Diagnostics.Trace.WriteLine(deviceId);
                            // nTries is incremented before the comparison, so failures 1 to 3
                            // retry and the fourth throws.
                            if ((nTries = nTries + 1) > 3)
                            {
                                throw new DeviceNotRespondingException(deviceId);
                            }
                            System.Diagnostics.Trace.WriteLine(string.Format("retry no {0} of max {1}", nTries, 3));
                        }
                        else
                        {
                            throw new DeviceNotRespondingException(deviceId + " (no retry advised)");
                        }
                    }
                    else
                    {
                        // Logged only when an earlier attempt of this call failed.
                        if (nTries > 0)
                        {
                            System.Diagnostics.Trace.WriteLine("Recovered in SendCommand ...");
                        }
                        return answer;
                    }
                }
                catch (UsbCommunicationException expectedException)
                {
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException(expectedException));
                    // Bus error

                    bool retryAdvised;
                    // Status is queried before the frame is decoded for the trace, so retryAdvised
                    // reflects the converter right after the error. This call can throw as well.
                    UpdateCommunicationStatus(out retryAdvised);

                    BusAddress busAddress;
                    byte nodeAddress;
                    string s = GetDecomposition(aCommand, out busAddress, out nodeAddress);
                    if (s != null)
                    {
                        System.Diagnostics.Trace.WriteLine("Which can be decomposed as: ");
                        System.Diagnostics.Trace.WriteLine(s);
                        System.Diagnostics.Trace.WriteLine("");
                    }

                    string deviceId = string.Format("busAddress = {0}, nodeAddress = 0x{1:X2}, command = '{2}'", busAddress, nodeAddress, Utils.byteArray2a(aCommand));
                    
                    if (retryAdvised)
                    {
                        // Unlike the empty-answer path, no "retry no" line is traced here.
                        if ((nTries = nTries + 1) > 3)
                        {
                            throw new DeviceNotRespondingException(deviceId);
                        }
                    }
                    else
                    {
                        throw new DeviceNotRespondingException(deviceId + " (no retry advised)");
                    }

                }
            }
        }


        /// <summary>
        /// Sends a command and returns an answer = returned data
        /// No Try/Retry
        /// </summary>
        private byte[] SendCommandWithoutRetry(byte[] aCommand, bool getAnswer)
        {
            bool logThis = false;
            // Frames are only traced at Info level or above, and frequent commands are further
            // filtered by MayBeLogged.
            if (ts.TraceInfo)
            {
                CommunicateLikeCondorBaseOverUsbExtender.Command cmd = (CommunicateLikeCondorBaseOverUsbExtender.Command)aCommand[0];
                if  (MayBeLogged(cmd)) 
                {
                    logThis = true;
                    System.Diagnostics.Trace.WriteLine(string.Format("> {0} ({1})", cmd, Utils.byteArray2a(aCommand)));
                }
            }

            // Send CMD via USB communicator
            lock (syncObject)
            {
                byte[] answer = usbCommunicator.WriteFile(aCommand, getAnswer);
                if (answer != null)  // when error it returns length 0
                {
                    if (logThis && answer.Length > 0)
                    {
                        if (answer.Length > c_nrofbytesperlinelogging)
                        {
                            System.Diagnostics.Trace.WriteLine("<");
                            System.Diagnostics.Trace.WriteLine(Utils.byteArray2a(answer, answer.Length, c_nrofbytesperlinelogging));
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("< " + Utils.byteArray2a(answer, answer.Length, c_nrofbytesperlinelogging));
                        }
                    }
                }

                return answer;
            }     
        }


        /// <summary>
        /// Reads the one-byte process status with CMD_STATUS and records it as the current
        /// channelStatus.
        /// </summary>
        private EnCondorCommunicationStatus UpdateChannelStatus()
        {
            byte[] answer;

            // Send command
            lock (syncObject)
            {

                answer = SendCommand(new byte[1] { (byte) Command.CMD_STATUS}, true);
            }

            // Any reply length other than exactly one byte throws WrongNrOfBytesReturnedException.
            if (answer.Length != 1)
            {
                throw new WrongNrOfBytesReturnedException("The USB to Digital IO converter returned an unexpected nr of bytes");
            }

            // Get channelstatus
            channelStatus = (EnCondorCommunicationStatus)answer[0];
            BaseCondorCommunication.AnalyzeStatusChanges(channelStatus, _previousStatus, ts.TraceVerbose, true);

            _previousStatus = channelStatus;

            return channelStatus;
        }


        /// <summary>
        /// Interprets the two-byte CMD_GETCOMMUNICATIONSTATUS reply as [error code, status]. It
        /// returns true only for error code 0, in which case retryAdvised is set when status bit
        /// 0x01 or 0x02 is set. Otherwise it returns false, with retry advice only after a
        /// handshake A or B timeout.
        /// </summary>
        private bool UpdateCommunicationStatus(out bool retryAdvised)
        {
            retryAdvised = false;

            // Send get communcation status
            byte[] cmdBuffer = { (byte)Command.CMD_GETCOMMUNICATIONSTATUS };
            // Sent without retry because SendCommand calls this method while handling its own
            // failures.
            byte[] usbToDigiIOAnswer = SendCommandWithoutRetry(cmdBuffer, true);
            // A null reply or one shorter than two bytes is treated as a disconnect.
            if (usbToDigiIOAnswer == null || usbToDigiIOAnswer.Length < 2)
            {
                throw new CondorDisconnectedException("The USB to Digital IO converter did not receive an answer from the Condor");
            }
            byte errorData = usbToDigiIOAnswer[0];
            if (errorData == 0)  // Success
            {
                channelStatus = (EnCondorCommunicationStatus)usbToDigiIOAnswer[1];
                BaseCondorCommunication.AnalyzeStatusChanges(channelStatus, _previousStatus, ts.TraceVerbose, true);

                _previousStatus = channelStatus;

                if ((((byte)(channelStatus)) & 2) == 2)
                {
                    retryAdvised = true;
                }
                if ((((byte)(channelStatus)) & 1) == 1)
                {
                    retryAdvised = true;
                }
                return true;
            }

            // A reported disconnect is thrown instead of returned, so callers never see false for
            // this case.
            if (errorData == (byte)Error.CondorNotConnected)
            {
                System.Diagnostics.Trace.WriteLine(((Error)errorData).ToString());
                throw new CondorDisconnectedException("The USB to Digital IO converter reports 'Condor " +
                       "disconnected'");
            }

            // On failure the status byte is stored without AnalyzeStatusChanges, and
            // _previousStatus is left unchanged.
            channelStatus = (EnCondorCommunicationStatus)usbToDigiIOAnswer[1];

            if (errorData == (byte)Error.HandshakeATimeout || errorData == (byte)Error.HandshakeBTimeout)
            {
                System.Diagnostics.Trace.WriteLine(((Error)errorData).ToString());
                // The converter is reset to idle before the caller retries after a handshake
                // timeout.
                SetStateIdle();
                retryAdvised = true;
            }
            // Error codes other than the ones handled above return false with no retry advice.
            return false;
        }


        /// <summary>
        /// This waits till process status is idle.
        /// </summary>
        private void WaitTillReady()
        {
            TimeSpan waitTime = TimeSpan.FromSeconds(5);
            DateTime dieTime = DateTime.Now + waitTime;
            do
            {
                // Sleep(0) only yields the time slice, so polling continues almost back to back
                // until the deadline.
                Thread.Sleep(0);

                bool retryAdvised;
                if (UpdateCommunicationStatus(out retryAdvised))
                {
                    if (retryAdvised)
                    {
                        System.Diagnostics.Trace.WriteLine("Not throwing RetryAdvisedToClarionException");
                    }
                    return;
                }
                else
                {
                    if (retryAdvised)
                    {
                        throw new DeviceNotRespondingException("");
                    }
                }
                // not acknowledged: wait
            } while (DateTime.Now <= dieTime);

            // time is finished, but the condor still did not respond..
            throw new TimeOutWhileWaitingForAnswerException(string.Format("The USB to Digital IO converter " +
                       "reports 'TimeOut = {0}'", waitTime));
        }


        /// <summary>
        /// Waits till processstatus is idle
        /// </summary>
        /// <exception cref="CondorDisconnectedException"/>
        /// <exception cref="TimeOutWhileWaitingForAnswerException"/>
        private void WaitTillProcessStatusIdle()
        {
            TimeSpan waitTime = TimeSpan.FromSeconds(5);
            DateTime dieTime = DateTime.Now + waitTime;
            do
            {
                // Send get communcation status
                byte[] cmdBuffer = { (byte) Command.CMD_GETCOMMUNICATIONSTATUS };
                byte[] usbToDigiIOAnswer = SendCommandWithoutRetry(cmdBuffer, true);
                if (usbToDigiIOAnswer == null || usbToDigiIOAnswer.Length<2)
                {
                    throw new CondorDisconnectedException("The USB to Digital IO converter did not receive an " +
                        "answer from the Condor");
                }

                // Evaluate
                byte errorData = usbToDigiIOAnswer[0];
                // Only the error byte is checked; the status byte of a successful reply is ignored
                // here.
                if (errorData == 0)   // Success
                {
                    return;
                }
                if (errorData == (byte) Error.CondorNotConnected)
                {
                    System.Diagnostics.Trace.WriteLine(((Error) errorData).ToString());
                    throw new CondorDisconnectedException("The USB to Digital IO converter reports 'Condor disconnected'");
                }
            } while (DateTime.Now <= dieTime);
            throw new TimeOutWhileWaitingForAnswerException(string.Format("The USB to Digital IO converter reports 'TimeOut = {0}'",waitTime));
        }


        /// <summary>
        /// Sends CMD_SETSTATEIDLE once, without waiting for an answer or retrying. It is used at
        /// construction and after handshake timeouts.
        /// </summary>
        private void SetStateIdle()
        {
            byte[] command = { (byte)Command.CMD_SETSTATEIDLE };

            SendCommandWithoutRetry(command, false);
        }

        /// <summary>
        /// Skips the bus write when the value is unchanged. For example, two Sends to node 0x20
        /// send the default timeout only once, while a broadcast to 0xFF in between forces both
        /// values to be sent again.
        /// </summary>
        private void SetHandshakeTimeout(int ticks)
        {
            if (_lastHandshakeTimeoutset != ticks)
            {
                PhysicalSetHandshakeTimeout(ticks);
                // The cache is updated only after the command was sent without an exception, so a
                // failed write is retried on the next call.
                _lastHandshakeTimeoutset = ticks;
            }
        }

        /// <summary>
        /// Sends the handshake timeout command to the gateway
        /// </summary>
        /// <param name="ticks"></param>
        private void PhysicalSetHandshakeTimeout(int ticks)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("SetHandshakeTimeout({0} ticks ( = {1} ms?))", ticks, 1000 * ticks * 0.00002));
            byte[] cmdArray;

            // Convert
            byte[] cmdBuffer = { (byte)Command.CMD_SET_HANDSHAKE_TIMEOUT, (byte) (ticks >> 8), (byte) (ticks) };
            cmdArray = cmdBuffer;

            // Write cmd
            SendCommand(cmdArray, false);
        }

        #endregion private methods



        /// <summary>
        /// Parses a CMD_MULTIPLE_SEND_RECEIVE frame back into text for the trace. The layout is a
        /// four-byte header (command, package count, retries, check flag) followed by 14 bytes per
        /// package. The bus and node of the first package are returned through the out parameters.
        /// </summary>
        static string DecompositionMultipleSendReceive( byte[] aCommand, out BusAddress busAddress, out byte nodeAddress)
        {
            int p = 0;
            busAddress = 0;
            nodeAddress = 0;

            // Cmd (byte)
            Command cmd = (Command)aCommand[p++];
            Trace.Assert(cmd == Command.CMD_MULTIPLE_SEND_RECEIVE);

            // Nr of packages (byte)
            int nrOfPackages = aCommand[p++];
            // The frame is expected to carry one to four packages; Trace.Assert reports a
            // violation but does not stop parsing.
            Trace.Assert(nrOfPackages > 0);     // 0..4
            Trace.Assert(nrOfPackages <= 4);

            // nrORetriesOnHandshakeTimeOut (byte)
            int nrORetriesOnHandshakeTimeOut = aCommand[p++];

            // Parameter transmission check (byte)
            bool checkTransmissionOfCmdParameters = (aCommand[p++] == 0x00) ? false : true;

            // Build list of packages
            List<ManagedSendReceivePackage> sendReceivePackages = new List<ManagedSendReceivePackage>();
            for (int i = 0; i < nrOfPackages; i++)
            {
                // Build 1 package
                ManagedSendReceivePackage sendReceivePackage = new ManagedSendReceivePackage();

                // Address (byte)
                sendReceivePackage.busAddress = (BusAddress)aCommand[p++];

                // Nodenr (byte)
                sendReceivePackage.nodeAddress = aCommand[p++];

                // Subnode (byte)
                sendReceivePackage.subAddress = aCommand[p++];

                // Cmd (byte)
                sendReceivePackage.command = aCommand[p++];

                // Data (8 bytes)
                sendReceivePackage.dataSent = new byte[8];
                // Exactly eight data bytes are read per package, matching the zero padding done
                // when the frame is built.
                for (int j = 0; j < sendReceivePackage.dataSent.Length; j++)
                {
                    sendReceivePackage.dataSent[j] = aCommand[p++];
                }

                // Timeout (byte)
                sendReceivePackage.timeOut = aCommand[p++];

                // Mask (byte)
                sendReceivePackage.mask = aCommand[p++];

                // Add package to list
                sendReceivePackages.Add(sendReceivePackage);

                if (i == 0)
                {
                    busAddress = sendReceivePackage.busAddress;
                    nodeAddress = sendReceivePackage.nodeAddress;
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("cmd                              = " + cmd);
            sb.AppendLine("nr of packages                   = " + nrOfPackages);
            sb.AppendLine("nrORetriesOnHandshakeTimeOut     = " + nrORetriesOnHandshakeTimeOut);
            sb.AppendLine("checkTransmissionOfCmdParameters = " + checkTransmissionOfCmdParameters);
            for (int i = 0; i < sendReceivePackages.Count; i++)
            {
                ManagedSendReceivePackage sendReceivePackage = sendReceivePackages[i];
                sb.AppendLine(sendReceivePackage.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns null and zero addresses for any frame that is not CMD_MULTIPLE_SEND_RECEIVE.
        /// </summary>
        static string GetDecomposition(byte[] aCommand, out BusAddress busAddress, out byte nodeAddress)
        {
            Command cmd = (Command)aCommand[0];
            switch (cmd)
            {
                case Command.CMD_MULTIPLE_SEND_RECEIVE:
                    return DecompositionMultipleSendReceive(aCommand, out busAddress, out nodeAddress);
                default:
                    busAddress = 0;
                    nodeAddress = 0;
                    return null;
            }
        }


        #region beheer en opbouw van de command array

        /// <summary>
        /// Builds an 18-byte single-package send/receive frame: command, package count 1, retries,
        /// check flag, bus, node, subnode, command byte, eight data bytes, timeout and mask.
        /// DecompositionMultipleSendReceive reads the same layout back.
        /// </summary>
        private static byte[] BuildCommandArray(Command cmd, BusAddress busAddress, byte nodeAddress, byte subNode, byte command, string sCommand, byte[] data, byte byteMask, byte timeOut, byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters)
{
    List<byte> cmdArray = new List<byte>();

    // Cmd (byte)
    cmdArray.Add((byte)cmd);

    // Nr of packages (byte)
    cmdArray.Add(0x01);        // For multiple send and receive, only one array is build = sent

    // nrORetriesOnHandshakeTimeOut
    cmdArray.Add(nrORetriesOnHandshakeTimeOut);

    // checkTransmission
    cmdArray.Add((byte)(checkTransmissionOfCmdParameters ? 1 : 0));

    // Address (byte)
    cmdArray.Add((byte)busAddress);

    // Node nr (byte)
    cmdArray.Add(nodeAddress);

    // Subnode (byte)
    cmdArray.Add(subNode);

    // Cmd (byte)
    cmdArray.Add(command);

    // Shorter data is zero-padded to eight bytes. For example, three data bytes are followed by
    // five zeros, and null data gives eight zeros.
    if (data != null)
    {
        // Data (8 bytes)
        int i = 0;
        for (; i < data.Length; i++)
        {
            cmdArray.Add(data[i]);
        }
        for (; i < 8; i++)
        {
            cmdArray.Add(0);
        }
    }
    else
    {
        for (int i = 0; i < 8; i++)
        {
            cmdArray.Add(0x00);
        }
    }

    // Timeout (byte)
    cmdArray.Add(timeOut);

    // Mask (byte)
    cmdArray.Add(byteMask);

    return cmdArray.ToArray();
}

/// <summary>
/// Multi-package version of the same layout: a four-byte header and then 14 bytes per package, so
/// two packages give 32 bytes. An empty array yields null.
/// </summary>
private static byte[] BuidCommandArray(Command cmd, ManagedSendReceivePackage[] packages, byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters)
{
    if (packages.Length < 1)
    {
        return null;
    }

    List<byte> cmdArray = new List<byte>();

    // Cmd (byte)
    cmdArray.Add((byte)cmd);

    // Nr of packages (byte)
    cmdArray.Add((byte)packages.Length);

    // nrORetriesOnHandshakeTimeOut
    cmdArray.Add(nrORetriesOnHandshakeTimeOut);

    // checkTransmission
    cmdArray.Add((byte)(checkTransmissionOfCmdParameters ? 1 : 0));

    foreach (ManagedSendReceivePackage package in packages)
    {
        // Address (byte)
        cmdArray.Add((byte)package.busAddress);

        // Node nr (byte)
        cmdArray.Add(package.nodeAddress);

        // Subnode (byte)
        cmdArray.Add(package.subAddress);

        // Cmd (byte)
        cmdArray.Add(package.command);

        // Data (8 bytes)
        byte[] data = package.dataSent;
        if (data != null)
        {
            int i = 0;
            for (; i < data.Length; i++)
            {
                cmdArray.Add(data[i]);
            }
            for (; i < 8; i++)
            {
                cmdArray.Add(0x00);
            }
        }
        else
        {
            for (int i = 0; i < 8; i++)
            {
                cmdArray.Add(0x00);
            }
        }

        // Timeout (byte)
        cmdArray.Add(package.timeOut);

        // Mask (byte)
        cmdArray.Add(package.mask);
    }

    return cmdArray.ToArray();
}


        
		/// <summary>
		/// Builds a 17-byte CMD_SEND frame: command, bus, node, subnode, command byte, eight data
		/// bytes, then timeout, retries, check flag and update flag. Unlike the send/receive
		/// frames, retries and the check flag come after the data here, and there is no package
		/// count or mask.
		/// </summary>
		private static byte[] BuidCommandArray(Command cmd, BusAddress busAddress, byte nodeAddress, byte subNode, byte command, string sCommand, byte[] data, byte timeOut, byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, bool updateStatus)
		{
			
			List<byte> cmdArray = new List<byte>();

			// Cmd (byte)
			cmdArray.Add((byte) cmd);
			
			// Address (byte)
			cmdArray.Add((byte) busAddress);		

			// Node nr (byte)
			cmdArray.Add(nodeAddress);		

			// Subnode (byte)
			cmdArray.Add(subNode);		

			// Cmd (byte)
			cmdArray.Add(command);

			// Data is padded with zeros to eight bytes in the same way as in the send/receive
			// frames.
			if (data != null)
			{
				// Data (8 bytes)
				int i = 0;
				for(; i < data.Length; i++)
				{
					cmdArray.Add(data[i]);
				}
				for(; i < 8; i++)
				{
					cmdArray.Add((byte) 0x00);
				}
			}
			else
			{
				for(int i = 0; i<8; i++)
				{
					cmdArray.Add((byte) 0x00);
				}
			}

			// Timeout (byte)
			cmdArray.Add(timeOut);

            // nrORetriesOnHandshakeTimeOut
            cmdArray.Add(nrORetriesOnHandshakeTimeOut);

            // checkTransmission
            cmdArray.Add((byte)(checkTransmissionOfCmdParameters ? 1 : 0));

            // update (byte)
            cmdArray.Add((byte)(updateStatus ? 1 : 0));

			return cmdArray.ToArray();
		}

#endregion beheer en opbouw van de command array


		/// <summary>
		/// Returns whether the command may be logged; frequent status and send commands are only logged at verbose level
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		private bool MayBeLogged(Command cmd)
		{
            if (ts.TraceVerbose)
            {
	            return true;
            }
            else
            {
                switch (cmd)
                {
                    case Command.CMD_GETCOMMUNICATIONSTATUS:
                    case Command.CMD_SEND:
                    case Command.CMD_RECEIVE:
                    case Command.CMD_STATUS:
                        return false;
                    default:
                        return true;
                }
            }
		}

    }
}
