/*
 * Drives a controller over a parallel port by writing numbered 4-bit values through the inherited
 * nibble I/O. Each command is framed as a reinitialize nibble, up to eight data bytes, an optional
 * echo check, node, sub-node and command bytes, and finally a bus nibble. Public entry points such
 * as SendCommand, SendReceive and MultipleSendReceive take the shared syncObject lock, send
 * through retrying helpers, then poll the status byte with GetStatus and read eight answer bytes
 * with GetAnswer. Handshake timeouts from the base class are retried a bounded number of times
 * with short sleeps, then rethrown as DeviceNotRespondingException or CondorDisconnectedException.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;

using WELRORA.CondorCommunicationShared;
using WELRORA.Lib;
using WELRORA.UtilsLegacy;
using WELRORA.UtilsManaged;


namespace WELRORA.CondorCommunication
{
    public class CommunicateLikeCondorBaseOverParallelPort : NibbleBasedPortIo, ICommunicateLikeCondorBase, ICommunicateLikeCondorForClarion
    {
        /// <summary>
        /// The general switch gates verbose logging of every command, answer and status change. The
        /// per-node switches below turn on verbose logging only for commands sent to that one node
        /// address.
        /// </summary>
        private static TraceSwitch ts = new TraceSwitch("logCommunicationCondorDirectIo", "");
        private static TraceSwitch tsNode00 = new TraceSwitch("logCommunicationCondorNode0x00Gateway", "");
        private static TraceSwitch tsNode20 = new TraceSwitch("logCommunicationCondorNode0x20Joystick", "");
        private static TraceSwitch tsNode30 = new TraceSwitch("logCommunicationCondorNode0x30DualStageXY", "");
        private static TraceSwitch tsNode31 = new TraceSwitch("logCommunicationCondorNode0x31DualStageZP", "");
        private static TraceSwitch tsNode32 = new TraceSwitch("logCommunicationCondorNode0x32DualStageT", "");
        private static TraceSwitch tsNode50 = new TraceSwitch("logCommunicationCondorNode0x50Adc", "");
        private static TraceSwitch tsNode60 = new TraceSwitch("logCommunicationCondorNode0x60Head", "");


        /// <summary>
        /// After the check for another controlling application, this resolves the port address to
        /// an LPT device name and opens it. If the address is not found,
        /// handleToParallellPortDriver keeps INVALID_HANDLE_VALUE, and Dispose then skips
        /// CloseHandle.
        /// </summary>
        public CommunicateLikeCondorBaseOverParallelPort(UInt64 portAddr, IBasicPortIO portIO, bool suppressCheckForOtherCondorApp)
            : base(portAddr, portIO)
        {
            CultureInfo cit = CultureInfo.InvariantCulture;

            Trace.WriteLine(string.Format(cit, "CommunicateLikeCondorBaseOverParallelPort(0x{0:X3}, suppressCheckForOtherCondorApp={1})",
                portAddr,
                suppressCheckForOtherCondorApp));

            if (null != m1)
            {
                m1.Close();
            }
            if (null != m2)
            {
                m2.Close();
            }

            // When suppressCheckForOtherCondorApp is true the check is skipped entirely and m1 is
            // not filled by this call. Otherwise a positive result aborts construction with an
            // exception before any device handle is opened.
            if (!suppressCheckForOtherCondorApp && (LibUtils.OtherWelroraApplicationControllingCondor(out m1)))
            {
                throw new OtherApplicationControllingCondorOverParallelPortException("Cannot take Control of the Condor (another application claimed control first)");
            }

            string sLpt;
            if (PortAddress2String(portIO, portAddr, out sLpt))
            {
                this.handleToParallellPortDriver = NativeMethods.CreateFileW(sLpt);
            }
        }

        /// <summary>
        /// Scans four two-byte table entries at 0x408, 0x40A, 0x40C and 0x40E. The first byte of
        /// each entry is the high byte. The index of the first entry that equals portAddr picks
        /// LPT1 to LPT4.
        /// </summary>
        private static bool PortAddress2String(IBasicPortIO portIO, UInt64 portAddr, out string deviceName)
        {
            for (int i = 0; i < 4; i++)
            {
                ulong readAddr = (ulong)(0x408 + (2 * i));

                byte bHi = portIO.ReadPortByte(readAddr);
                byte bLo = portIO.ReadPortByte(readAddr + 1);

                // Example: bHi = 0x02 and bLo = 0xBC give 0x02BC. A match at i = 1 yields the LPT2
                // device name.
                UInt64 uiTmp = (((UInt64)bHi) << 8) + bLo;

                if (uiTmp == portAddr)
                {
                    switch (i)
                    {
                        case 0:
                            deviceName = "\\\\.\\LPT1:";
                            return true;
                        case 1:
                            deviceName = "\\\\.\\LPT2:";
                            return true;
                        case 2:
                            deviceName = "\\\\.\\LPT3:";
                            return true;
                        case 3:
                            deviceName = "\\\\.\\LPT4:";
                            return true;
                    }
                }
            }

            // No entry matched, so the caller gets an empty name and false, and it must not open a
            // device.
            deviceName = "";
            return false;
        }


        /// <summary>
        /// Set on every framed send from the per-node trace switches and read later by GetAnswer.
        /// The answer is therefore logged according to the node of the most recent command, not the
        /// one that produced the answer.
        /// </summary>
        bool logNow;
        /// <summary>
        /// Returns true when the status byte has no bits set other than
        /// WATCHDOG_TIMER_TIMEOUT_OCCURRED and TOOL_PROTECTION_QUIT, so both flags are tolerated.
        /// toolProtectionError reports the TOOL_PROTECTION_QUIT bit on its own.
        /// </summary>
        public bool GetCommunicationStatus(out bool toolProtectionError)
        {
            EnCondorCommunicationStatus s = GetStatus();
            toolProtectionError = (((byte)EnCondorCommunicationStatus.TOOL_PROTECTION_QUIT) == (((byte)s) & ((byte)EnCondorCommunicationStatus.TOOL_PROTECTION_QUIT)));
            if (((byte)EnCondorCommunicationStatus.WATCHDOG_TIMER_TIMEOUT_OCCURRED) == ((byte)s)
                ||
                (0 == (((byte)s) & (~(((byte)EnCondorCommunicationStatus.WATCHDOG_TIMER_TIMEOUT_OCCURRED) | ((byte)EnCondorCommunicationStatus.TOOL_PROTECTION_QUIT))))))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Makes at most six attempts (nTries 0 to 5), with 20 ms between them.
        /// BaseCondorCommunication.RetryAdvised decides from the status whether to try again. The
        /// command details are logged once, on the first retry. When every attempt is advised to
        /// retry, CommunicationTimeoutException is thrown.
        /// </summary>
        public void SendCommand(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, Byte[] data, bool ignoreTimeouts)
        {
            for (int nTries = 0; nTries <= 5; nTries++)
            {
                if (nTries > 0)
                {
                    if (1 == nTries)
                    {
                        Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, " > 'bus={0}, node={1:X2}, subNode={2:X2}, cmd={3:X2} ({4}), data='{5}''", busAddress, nodeAddress, 0, command, sCommand, Utils.byteArray2a(data)));
                    }

                    Thread.Sleep(20);
                    Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, " !Attempt no {0} (after {1} [ms])", 1 + nTries, 20));
                }

                EnCondorCommunicationStatus status;

                bool gotLock = false;
                try
                {
                    // The lock covers only one send plus its status read. Between retries other
                    // threads may use the port unless the caller already holds syncObject.
                    Monitor.Enter(syncObject, ref gotLock);
                    SendFull12ByteCommand(busAddress, nodeAddress, 0, command, sCommand, data);
                    status = GetStatus();
                }
                finally
                {
                    if (gotLock)
                    {
                        Monitor.Exit(syncObject);
                    }
                }


                if (!BaseCondorCommunication.RetryAdvised(status, ignoreTimeouts))
                {
                    return;
                }
            }

            throw new CommunicationTimeoutException("Timeout");
        }

        /// <summary>
        /// Holds syncObject across the send and the answer read so that no other thread's command
        /// can overwrite the answer in between. The nested Enter inside SendCommand succeeds
        /// because Monitor locks are re-entrant.
        /// </summary>
        public Byte[] SendCommandGetAnswer(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, Byte[] data, bool ignoreTimeouts)
        {
            bool gotLock = false;
            byte[] bytes;
            try
            {
                Monitor.Enter(syncObject, ref gotLock);
                SendCommand(busAddress, nodeAddress, command, sCommand, data, ignoreTimeouts);
                bytes = GetAnswer();
            }
            finally
            {
                if (gotLock)
                {
                    Monitor.Exit(syncObject);
                }
            }

            return bytes;
        }
        /// <summary>
        /// Sends one framed command without reading status or answer. It keeps syncObject locked
        /// for lockTime afterwards, so other threads cannot talk to the device during that
        /// interval.
        /// </summary>
        public void SendCommandNoWait(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, TimeSpan lockTime)
        {
            Trace.WriteLine(string.Format(@"SendCommandNoWait({0}, {1:X2}, {2:X2}, {3}, {4}, lockTime={5})", busAddress, nodeAddress, command, sCommand, Utils.byteArray2a(data), lockTime));
            bool gotLock = false;
            try
            {
                Monitor.Enter(syncObject, ref gotLock);
                SendFull12ByteCommand(busAddress, nodeAddress, 0, command, sCommand, data);
                if (ts.TraceInfo)
                {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Sleep {0}", lockTime));
                }
                Thread.Sleep(lockTime);
            }
            finally
            {
                if (gotLock)
                {
                    Monitor.Exit(syncObject);
                }
            }
        }
        /// <summary>
        /// Runs testCommunication up to four times, sleeping 100 ms after each of the first three
        /// failures. Trace: a failure makes nTries 1, 2, 3 and then 4, and at 4 the loop breaks and
        /// returns false.
        /// </summary>
        public bool CommunicationOk()
        {
            Trace.WriteLine(@"CommunicationOk()");
            bool communicationOk = false;
            int nTries = 0;
            do
            {
                communicationOk = testCommunication();
                if (communicationOk)
                {
                    return true;
                }

                if (++nTries > 3)
                {
                    break;
                }

                Thread.Sleep(100);
                Trace.WriteLine(Utils.Timestamp + string.Format(" The Condor does not seem to respond. Attempt no {0}", 1 + nTries));
            }
            while (!communicationOk);

            return false;
        }
        /// <summary>
        /// Only the checkTransmissionOfCmdParameters field is changed.
        /// SendFull12ByteCommandWithoutRetry reads it on every send, while Send and SendReceive
        /// take their own parameter of the same name instead.
        /// </summary>
        public void ChangeCommunicationParameters(bool checkTransmissionOfCmdParameters)
        {
            Trace.WriteLine(string.Format("checkTransmissionOfCmdParameters = {0}", checkTransmissionOfCmdParameters));
            this.checkTransmissionOfCmdParameters = checkTransmissionOfCmdParameters;
        }

        private bool checkTransmissionOfCmdParameters;

        /// <summary>
        /// Pause before each retry after a handshake timeout in Send, SendFull12ByteCommand and
        /// GetStatus.
        /// </summary>
        private TimeSpan timeToWaitAfterHandshakeTimeout = TimeSpan.FromMilliseconds(20);

        /// <summary>
        /// Normalizes dataOrg to exactly eight bytes: null gives eight zeros, shorter input is
        /// zero-padded, and bytes past the eighth are dropped with a trace line. Example: {0x12}
        /// becomes 12 00 00 00 00 00 00 00 with dataOnlyZeros false. Here the parameter
        /// checkTransmissionOfCmdParameters shadows the field of the same name.
        /// </summary>
        private void SendCommandWithoutRetry(BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] dataOrg, byte timeOut, bool checkTransmissionOfCmdParameters, bool updateStatus)
        {
            byte[] data = new byte[8];
            bool dataOnlyZeros = true;

            if (null == dataOrg)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < dataOrg.Length; i++)
                {
                    if (i < data.Length)
                    {
                        data[i] = dataOrg[i];
                        if (0 != data[i])
                        {
                            dataOnlyZeros = false;
                        }
                    }
                    else
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, " Max nr of bytes to send is {0}", data.Length));
                        break;
                    }
                }

                for (int i = dataOrg.Length; i < data.Length; i++)
                {
                    data[i] = 0;
                }
            }


            // Makes up to three transmission rounds. If all three fail the echo check, the method
            // returns without sending the node, command or bus nibbles and without throwing.
            int nToDesistrans = 0;
            bool done = false;

            while (!done && nToDesistrans++ < 3)
            {
                SendNibble(127, 0); // tell the Condor "reinitialize transmission" and reset Watchdog

                // When every data byte is zero, the sixteen data nibbles are not written at all
                // and only the reinitialize nibble precedes the addresses.
                if (!dataOnlyZeros)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Byte i goes to nibble addresses 7 + 2i and 8 + 2i, covering 7 to 22. For
                        // example, byte 3 uses addresses 13 and 14.
                        SendByteIn2Nibbles((byte)(7 + 2 * i), data[i]);
                    }
                }

                if (checkTransmissionOfCmdParameters)
                {
                    // Nibble 27 carries the caller's timeOut, and then the eight bytes read back
                    // are compared with what was sent. A null or wrong-length reply counts as a
                    // failed round too.
                    SendNibble(27, timeOut);

                    byte[] answ = GetAnswer();

                    if (null != answ && 8 == answ.Length)
                    {
                        bool transOk = true;
                        for (int i = 0; i < 8; i++)
                        {
                            if (data[i] != answ[i])
                            {
                                transOk = false;
                                // A mismatch pauses 20 ms and repeats the whole round, starting
                                // again from the reinitialize nibble.
                                Thread.Sleep(20);
                                break;
                            }
                        }

                        if (transOk)
                        {
                            // Node, sub-address and command occupy nibble pairs 1/2, 3/4 and 5/6,
                            // always written after the data. The bus nibble is sent last of all.
                            SendByteIn2Nibbles(1, nodeAddress);
                            SendByteIn2Nibbles(3, subAddress);
                            SendByteIn2Nibbles(5, command);

                            SendNibble((byte)BusAddressToNibbleCommand(busAddress), timeOut);

                            done = true;
                        }
                    }
                }
                else
                {
                    SendByteIn2Nibbles(1, nodeAddress);
                    SendByteIn2Nibbles(3, subAddress);
                    SendByteIn2Nibbles(5, command);

                    SendNibble((byte)BusAddressToNibbleCommand(busAddress), timeOut);

                    done = true;
                }
            }
        }


        /// <summary>
        /// Retries SendCommandWithoutRetry on handshake timeouts only, so it makes
        /// nrORetriesOnHandshakeTimeOut + 1 attempts in total. Example: with a value of 2, a third
        /// timeout throws DeviceNotRespondingException, and with 0 the first timeout throws. Any
        /// other exception passes straight through.
        /// </summary>
        public void Send(BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] dataOrg, byte timeOut, byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, bool updateStatus)
        {
            int numberOfAttempts = 0;
            while (true)
            {
                try
                {
                    SendCommandWithoutRetry(busAddress, nodeAddress, subAddress, command, dataOrg, timeOut, checkTransmissionOfCmdParameters, updateStatus);
                    if (0 != numberOfAttempts)
                    {
                        Trace.WriteLine("Recovered ...");
                    }
                    break;
                }
                catch (CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo e)
                {
                    string errGrpPhrase = string.Format("busAddress = {0}, nodeAddress = 0x{1:X2}, command = 0x{2:X2}, nTries = {3}, nrORetriesOnHandshakeTimeOut = {4}", busAddress, nodeAddress, command, numberOfAttempts, nrORetriesOnHandshakeTimeOut);
                    if (numberOfAttempts == 0)
                    {
                        Trace.WriteLine(errGrpPhrase);
                    }
                    Trace.WriteLine(Utils.DescribeExpectedException(e));
                    if (++numberOfAttempts > nrORetriesOnHandshakeTimeOut)
                    {
                        throw new DeviceNotRespondingException(errGrpPhrase);
                    }
                    System.Threading.Thread.Sleep(this.timeToWaitAfterHandshakeTimeout);
                }
            }
        }

        /// <summary>
        /// Wait and Status both return one retried status read. They do not poll until the device
        /// becomes idle.
        /// </summary>
        public EnCondorCommunicationStatus Wait()
        {
            return GetStatus();
        }

        /// <summary>
        /// Returns the eight answer bytes from GetAnswer.
        /// </summary>
        public Byte[] Receive(Byte mask)
        {
            return GetAnswer();
        }

        public EnCondorCommunicationStatus Status()
        {
            return GetStatus();
        }

        public bool Ok()
        {
            return CommunicationOk();
        }
        /// <summary>
        /// Keeps only the low four bits of the value, so 0x3C is sent as 0x0C. The byte returned by
        /// the base call is discarded here, whereas ReceiveNibble below returns it.
        /// </summary>
        void ICommunicateLikeCondorForClarion.SendNibble(byte cmd, byte nibble)
        {
            SendNibble(cmd, (byte)(nibble & 0x0F));
        }

        public byte ReceiveNibble(byte cmd, byte nibble)
        {
            return SendNibble(cmd, (byte)(nibble & 0x0F));
        }

        /// <summary>
        /// Holds syncObject for the whole send, status and answer sequence. The send is repeated
        /// while the status shows COMMAND_PARAMETERS_CORRUPTED or COMMAND_STATUS_CORRUPTED, with a
        /// 10 ms pause between tries. nTriesNoComm goes 1, 2, 3, 4, so the fourth corrupted status
        /// throws DeviceNotRespondingException. status holds the last status read when the method
        /// returns.
        /// </summary>
        public byte[] SendReceive(byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] data, byte timeOut, byte mask, ref EnCondorCommunicationStatus status)
        {
            int nTriesNoComm = 1;
            string errorMessage;
            bool gotLock = false;
            byte[] answer;
            try
            {
                Monitor.Enter(syncObject, ref gotLock);

                while (true)
                {
                    Send(busAddress, nodeAddress, subAddress, command, data,
                        timeOut, nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters, false);
                    status = Wait();

                    if ((((byte)EnCondorCommunicationStatus.COMMAND_PARAMETERS_CORRUPTED) & (byte)status) != ((byte)EnCondorCommunicationStatus.COMMAND_PARAMETERS_CORRUPTED)
                        &&
                        (((byte)EnCondorCommunicationStatus.COMMAND_STATUS_CORRUPTED) & (byte)status) != ((byte)EnCondorCommunicationStatus.COMMAND_STATUS_CORRUPTED))
                    {
                        break;
                    }
                    errorMessage = string.Format("busAddress = {0}, nodeAddress = 0x{1:X2}, command = 0x{2:X2}, status = {3}, nTries = {4}, nrORetriesOnHandshakeTimeOut = {5}", busAddress, nodeAddress, command, status, nTriesNoComm, nrORetriesOnHandshakeTimeOut);
                    Trace.WriteLine(errorMessage);
                    if (nTriesNoComm++ > 3)
                    {
                        throw new DeviceNotRespondingException(errorMessage);
                    }

                    Thread.Sleep(10);
                }

                // Reached only after a status without either corruption bit, so the answer belongs
                // to the command just sent.
                answer = Receive(mask);
            }
            finally
            {
                if (gotLock)
                {
                    Monitor.Exit(syncObject);
                }
            }            
            return answer;
        }

        /// <summary>
        /// Keeps the lock across the whole batch so the packages run back to back in array order,
        /// with no other thread's command in between. An exception from any package aborts the
        /// loop, and the remaining packages are not sent.
        /// </summary>
        public void MultipleSendReceive(byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, ManagedSendReceivePackage[] packages)
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(syncObject, ref gotLock);
                for (int i = 0; i < packages.Length; i++)
                {
                    ManagedSendReceivePackage p = packages[i];
                    p.dataReceived = SendReceive(nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters, p.busAddress, p.nodeAddress, p.subAddress, p.command, p.dataSent, p.timeOut, p.mask, ref p.status);
                }
            }
            finally
            {
                if (gotLock)
                {
                    Monitor.Exit(syncObject);
                }
            }            
        }

        /// <summary>
        /// Closes the native device handle only if the constructor opened one. The mutex fields are
        /// nulled after closing, so a second Dispose call does not close them again. The base class
        /// is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (INVALID_HANDLE_VALUE != this.handleToParallellPortDriver)
            {
                NativeMethods.CloseHandle(this.handleToParallellPortDriver);
            }

            if (null != m1)
            {
                Trace.WriteLine("m1.close");
                m1.Close();
                m1 = null;
            }

            if (null != m2)
            {
                Trace.WriteLine("m2.close");
                m2.Close();
                m2 = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// INVALID_HANDLE_VALUE is the Win32 value -1, used here as the "not opened" marker for
        /// handleToParallellPortDriver.
        /// </summary>
        static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        IntPtr handleToParallellPortDriver = INVALID_HANDLE_VALUE;

        Mutex m1, m2;   // mutexes that ensures only one applicationo controlls the Condor at a time


        /// <summary>
        /// Has the same retry shape as Send, but with a fixed limit: four attempts in total, then
        /// DeviceNotRespondingException. The block after the catch runs only after a timeout,
        /// because success leaves the loop first.
        /// </summary>
        private void SendFull12ByteCommand(BusAddress busAddress, byte nodeAddress, byte subNode, byte command, string sCommand, byte[] dataOrg)
        {
            int numberOfAttempts = 0;
            while (true)
            {
                try
                {
                    SendFull12ByteCommandWithoutRetry(busAddress, nodeAddress, subNode, command, sCommand, dataOrg);
                    if (0 != numberOfAttempts)
                    {
                        Trace.WriteLine("Recovered ...");
                    }
                    break;
                }
                catch (CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo e)
                {
                    string errGrpPhrase = string.Format("busAddress = {0}, nodeAddress = 0x{1:X2}, command = 0x{2:X2}, nTries = {3}, nrORetriesOnHandshakeTimeOut = {4}", busAddress, nodeAddress, sCommand, numberOfAttempts, 3);
                    if (0 == numberOfAttempts)
                    {
                        Trace.WriteLine(errGrpPhrase);
                    }
                    Trace.WriteLine(Utils.DescribeExpectedException(e));
                    if (++numberOfAttempts > 3)
                    {
                        throw new DeviceNotRespondingException(errGrpPhrase);
                    }
                    System.Threading.Thread.Sleep(this.timeToWaitAfterHandshakeTimeout);
                }

                // After the first timeout numberOfAttempts is 1, so the full command is logged
                // once. Later timeouts skip this line.
                if (numberOfAttempts < 2)
                {
                    Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, "data sent: > 'bus={0}, node=0x{1:X2}, subNode=0x{2:X2}, cmd=0x{3:X2} ({4}), data='{5}''", busAddress, nodeAddress, subNode, command, sCommand, Utils.byteArray2a(dataOrg)));
                }
            }
        }

        /// <summary>
        /// Framing is identical to SendCommandWithoutRetry, but with a timeout nibble value of 0.
        /// The echo check is controlled by the checkTransmissionOfCmdParameters field, and
        /// mismatches are logged in detail. Before sending, logNow is set from the trace switch of
        /// the target node, and GetAnswer then uses it for the next answer.
        /// </summary>
        private void SendFull12ByteCommandWithoutRetry(BusAddress busAddress, byte nodeAddress, byte subNode, byte command, string sCommand, byte[] dataOrg)
        {
            if (tsNode00.TraceVerbose && (0x00 == nodeAddress)
                ||
                tsNode20.TraceVerbose && (0x20 == nodeAddress)
                ||
                tsNode30.TraceVerbose && (0x30 == nodeAddress)
                ||
                tsNode31.TraceVerbose && (0x31 == nodeAddress)
                ||
                tsNode32.TraceVerbose && (0x32 == nodeAddress)
                ||
                tsNode50.TraceVerbose && (0x50 == nodeAddress)
                ||
                tsNode60.TraceVerbose && (0x60 == nodeAddress))
            {
                logNow = true;
            }
            else
            {
                logNow = false;
            }

            if (ts.TraceVerbose || logNow)
            {
                Trace.WriteLine(Utils.Timestamp + string.Format(CultureInfo.InvariantCulture, " > 'bus={0}, node={1:X2}, subNode={2:X2}, cmd={3:X2} ({4}), data='{5}''", busAddress, nodeAddress, subNode, command, sCommand, Utils.byteArray2a(dataOrg)));
            }
            // Pads or truncates the data to eight bytes exactly as in SendCommandWithoutRetry.
            byte[] data = new byte[8];
            bool dataOnlyZeros = true;

            if (null == dataOrg)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < dataOrg.Length; i++)
                {
                    if (i < data.Length)
                    {
                        data[i] = dataOrg[i];
                        if (0 != data[i])
                        {
                            dataOnlyZeros = false;
                        }
                    }
                    else
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, " Max nr of bytes to send is {0}", data.Length));
                        break;
                    }
                }

                for (int i = dataOrg.Length; i < data.Length; i++)
                {
                    data[i] = 0;
                }
            }


            int nToDesistrans = 0;
            bool done = false;

            // There are at most three rounds. If the echo never matches, the method returns
            // without sending node, command or bus nibbles and without raising an error.
            while (!done && nToDesistrans++ < 3)
            {
                SendNibble(127, 0); // tell the Condor "reinitialize transmission" and reset Watchdog

                if (!dataOnlyZeros)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        SendByteIn2Nibbles((byte)(7 + 2 * i), data[i]);
                    }
                }

                if (checkTransmissionOfCmdParameters)
                {
                    SendNibble(27, 0);
                    
                    byte[] answ = GetAnswer();

                    if (null != answ && 8 == answ.Length)
                    {
                        bool transOk = true;
                        for (int i = 0; i < 8; i++)
                        {
                            if (data[i] != answ[i])
                            {
                                // nToDesistrans has already been incremented by the loop test, so
                                // the round number logged here starts at 1.
                                Trace.WriteLine(Utils.Timestamp + string.Format(" Data transmission problem, transmission no {0} of max {1}", nToDesistrans, 3));
                                transOk = false;

                                Trace.WriteLine(" data sent: " + Utils.byteArray2a(data));
                                Trace.WriteLine(" data recv: " + Utils.byteArray2a(answ));
                                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, " About: 'bus={0}, node={1:X2}, subNode={2:X2}, cmd={3:X2} ({4}), data='{5}''", busAddress, nodeAddress, subNode, command, sCommand, Utils.byteArray2a(dataOrg)));

                                Thread.Sleep(20);
                                break;
                            }
                        }

                        if (transOk)
                        {
                            SendByteIn2Nibbles(1, nodeAddress);
                            SendByteIn2Nibbles(3, subNode);
                            SendByteIn2Nibbles(5, command);

                            SendNibble((byte)BusAddressToNibbleCommand(busAddress), 0);

                            done = true;
                        }
                    }
                }
                else
                {
                    SendByteIn2Nibbles(1, nodeAddress);
                    SendByteIn2Nibbles(3, subNode);
                    SendByteIn2Nibbles(5, command);

                    SendNibble((byte)BusAddressToNibbleCommand(busAddress), 0);

                    done = true;
                }
            }
        }
        /// <summary>
        /// Makes four attempts in total when handshake timeouts occur, pausing
        /// timeToWaitAfterHandshakeTimeout between them. After the fourth timeout it throws
        /// CondorDisconnectedException carrying the base class's error text. Status values that are
        /// not OK are returned, not thrown.
        /// </summary>
        private EnCondorCommunicationStatus GetStatus()
        {
            for (int nTries = 0; ; )
            {
                try
                {
                    EnCondorCommunicationStatus s = GetStatusWithoutRetry();
                    if (0 != nTries)
                    {
                        Trace.WriteLine("Recovered in GetStatus ...");
                    }
                    return s;
                }
                catch (CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo e)
                {
                    if (0 == nTries)
                    {
                        Trace.WriteLine("GetStatus");
                    }
                    Trace.WriteLine(Utils.DescribeExpectedException(e));
                    if (++nTries > 3)
                    {
                        throw new CondorDisconnectedException(e.ErrorMsg.ErrorString);
                    }
                    System.Threading.Thread.Sleep(this.timeToWaitAfterHandshakeTimeout);
                }
            }
        }

        /// <summary>
        /// Last status seen, used so that AnalyzeStatusChanges can compare old and new values
        /// across calls. It starts as ALL_OK, so the first status that is not OK counts as a
        /// change.
        /// </summary>
        private EnCondorCommunicationStatus _previousStatus = EnCondorCommunicationStatus.ALL_OK; 
        /// <summary>
        /// Reads the status byte with single-byte command 0x2E while holding the lock. Any value
        /// other than ALL_OK or NEW_ANSWER_IS_READY leads to a second read 50 ms later, and that
        /// second value is the one returned.
        /// </summary>
        private EnCondorCommunicationStatus GetStatusWithoutRetry()
        {
            byte statusByte;
            bool gotLock = false;
            try
            {
                Monitor.Enter(syncObject, ref gotLock);
                statusByte = PutSingleByteCommand(0x2E /* get status */);
            }
            finally
            {
                if (gotLock)
                {
                    Monitor.Exit(syncObject);
                }
            }

            EnCondorCommunicationStatus status = (EnCondorCommunicationStatus)statusByte;
            // The analysis runs on every first read. The second read below is analysed and stored
            // only when it differs from the first.
            BaseCondorCommunication.AnalyzeStatusChanges(status, _previousStatus, ts.TraceVerbose, true);
            _previousStatus = status;

            switch (status)
            {
                case EnCondorCommunicationStatus.ALL_OK:
                    break;

                case EnCondorCommunicationStatus.NEW_ANSWER_IS_READY:
                    break;

                default:
                    Thread.Sleep(50);
                    gotLock = false;
                    try
                    {
                        Monitor.Enter(syncObject, ref gotLock);
                        statusByte = PutSingleByteCommand(0x2E /* get status */);
                    }
                    finally
                    {
                        if (gotLock)
                        {
                            Monitor.Exit(syncObject);
                        }
                    }
                    status = (EnCondorCommunicationStatus)statusByte;
                    if (_previousStatus != status)
                    {
                        BaseCondorCommunication.AnalyzeStatusChanges(status, _previousStatus, ts.TraceVerbose, true);
                        _previousStatus = status;
                    }
                    break;
            }

            return (EnCondorCommunicationStatus)statusByte;
        }

        /// <summary>
        /// Reads eight answer bytes from byte addresses 30, 32, ..., 44 through GetByte. It does
        /// not check the status first, so callers read status before calling it.
        /// </summary>
        private byte[] GetAnswer()
        {
            byte[] answer = new byte[8];

            for (int i = 0; i < answer.Length; i++)
            {
                answer[i] = GetByte((byte)(30 + 2 * i));
            }

            if (ts.TraceVerbose || logNow)
            {
                Trace.WriteLine(Utils.Timestamp + " < '" + Utils.byteArray2a(answer) + "'");
            }

            return answer;
        }

        /// <summary>
        /// Splits the byte into high and low nibbles at consecutive addresses. Example: address 7
        /// with 0xA5 sends (7, 0x0A) then (8, 0x05).
        /// </summary>
        private void SendByteIn2Nibbles(byte address, byte command)
        {
            SendNibble(address, (byte)(command >> 4));
            SendNibble((byte)(address + 1), (byte)(command & 0x0F));
        }
        /// <summary>
        /// Maps the three known buses to their nibble commands. Any other value throws
        /// ApplicationException before anything is sent, because the caller has already written the
        /// data and address nibbles.
        /// </summary>
        private NibbleCommand BusAddressToNibbleCommand(BusAddress busAddress)
        {
            switch (busAddress)
            {
                case BusAddress.NODE_BUS0: return NibbleCommand.NODE_BUS0;
                case BusAddress.NODE_BUS1: return NibbleCommand.NODE_BUS1;
                case BusAddress.NODE_BUS2: return NibbleCommand.NODE_BUS2;
            }
            throw new ApplicationException(string.Format("non existing bus address 0x{0:X2}, only accepting addresses in the range [0x{1:X2} .. 0x{2:X2}]", (byte)busAddress, (byte)BusAddress.NODE_BUS0, (byte)BusAddress.NODE_BUS2));
        }

        /// <summary>
        /// Sends nibble command 120 with each value 0 to 15 and expects the value XOR 0x0A back.
        /// For example, 5 must return 0x0F and 10 must return 0x00. The first mismatch returns
        /// false. A handshake timeout is logged and also gives false, while other exceptions
        /// propagate.
        /// </summary>
        private bool testCommunication()
        {
            Trace.WriteLine(@"testCommunication()");
            
            bool errFound = false;
            StringBuilder errMsg = new StringBuilder();
            byte i;
            try
            {
                bool gotLock = false;
                try
                {
                    Monitor.Enter(syncObject, ref gotLock);
                    for (i = 0; i <= 15; i++)
                    {
                        byte answer = SendNibble(120, i);
                        byte expected = (byte)(i ^ 0x0A);
                        if (expected != answer)
                        {
                            errMsg.AppendFormat(@"answer[{0}] = 0x{1:X2} != 0x{2:X2}; ", i, answer, expected);
                            errFound = true;
                            return false;
                        }
                    }
                }
                finally
                {
                    if (gotLock)
                    {
                        Monitor.Exit(syncObject);
                    }
                }
                if (errFound)
                {
                    throw new UnreliableCommunicationException(errMsg.ToString());
                }                
                return true;
            }
            catch (CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo e)
            {
                Trace.WriteLine(Utils.DescribeExpectedException(e));
            }

            return false;
        }
    }

    /// <summary>
    /// WrongNrOfBytesReturnedException and the three classes after it only pass their message to
    /// ExceptionForUI. UnreliableCommunicationException is the one referenced in testCommunication.
    /// </summary>
    public class WrongNrOfBytesReturnedException : ExceptionForUI
    {
        public WrongNrOfBytesReturnedException(string msg) : base(msg)
        {
        }
    }

    public class NoUsbToDigitalIOConverterException : ExceptionForUI
    {
        public NoUsbToDigitalIOConverterException(string msg) : base(msg)
        {
        }
    }

    public class TimeOutWhileWaitingForAnswerException : ExceptionForUI
    {
        public TimeOutWhileWaitingForAnswerException(string msg) : base(msg)
        {
        }
    }

    public class UnreliableCommunicationException : ExceptionForUI
    {
        public UnreliableCommunicationException(string msg) : base(msg)
        {
        }
    }

}
