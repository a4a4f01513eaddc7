/*
 * Provides a client and a server that both implement the Condor base communication interface. The
 * client packs each command into a fixed 12-byte frame (bus address, node address, a zero
 * command-word type, the command byte, then data padded with zeros) and writes it to a named pipe.
 * For request/response calls it then reads an 8-byte answer back. The server forwards each
 * interface call unchanged to a channel that the factory creates for a PC printer port. One static
 * lock in the client serializes pipe writes and keeps each command paired with its answer.
 */
using System;
using WELRORA.CondorCommunicationShared;
using System.Diagnostics;
using WELRORA.Lib;
using WELRORA.UtilsManaged;
using System.Runtime.InteropServices;

namespace WELRORA.CondorCommunication
{
    [ComVisible(false)]
    public class CommunicationTimeoutException : ExceptionForUI
    {
        public CommunicationTimeoutException(string msg)
            : base(msg)
        {

        }
    }

    [ComVisible(false)]
    public class OtherApplicationControllingCondorOverParallelPortException : ExceptionForUI
    {
        public OtherApplicationControllingCondorOverParallelPortException(string msg)
            : base(msg)
        {

        }
    }


    public class CommunicateLikeCondorBaseOverNamedPipeClient : ICommunicateLikeCondorBase, IDisposable
    {
        /// <summary>
        /// Static, so all client instances share it. C# locks are reentrant, so SendCommand can
        /// take it again while SendCommandGetAnswer already holds it.
        /// </summary>
        private static readonly Object syncObject = new LockClass();
        internal class LockClass { }

        NamedPipeClient pipe;
        /// <summary>
        /// The pipe is connected during construction, so no separate open call is made before
        /// sending.
        /// </summary>
        public CommunicateLikeCondorBaseOverNamedPipeClient(string computer, string pipeName)
        {
            pipe = new NamedPipeClient(computer, pipeName);
            pipe.Connect();
        }

        /// <summary>
        /// Reports success without querying the pipe, and toolProtectionError is always false.
        /// </summary>
        public bool GetCommunicationStatus(out bool toolProtectionError)
        {
            toolProtectionError = false;
            return true;
        }

        public void SendCommand(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, bool ignoreTimeouts)
        {
            if (this.pipe != null)
            {
                // The four header bytes leave room for eight data bytes. A data array longer than
                // eight makes the copy loop index past the end and throw IndexOutOfRangeException.
                byte[] cmd = new byte[12];
                int i = 0;
                cmd[i++] = (byte)busAddress;
                cmd[i++] = nodeAddress;
                cmd[i++] = 0; // command word type
                cmd[i++] = command;

                if (data != null)
                {
                    for (int j = 0; j < data.Length; j++)
                    {
                        cmd[i++] = data[j];
                    }
                }

                // Zero-fills the rest of the frame. For example, with three data bytes, positions
                // 4–6 hold the data and positions 7–11 become 0.
                while (i < cmd.Length)
                {
                    cmd[i] = 0;
                    i++;
                }

                lock (syncObject)
                {
                    pipe.Write(cmd);
                }


            }
        }

        public void SendCommandNoWait(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, TimeSpan lockTime)
        {
            // Writes the same frame as SendCommand; there is no separate non-waiting path here.
            Trace.WriteLine("SendCommandNoWait, no good implementation over parallel port for init ADC + broadcast commands");
            SendCommand(busAddress, nodeAddress, command, sCommand, data, false);
        }

        public byte[] SendCommandGetAnswer(BusAddress busAddress, byte nodeAddress, byte command, string sCommand,
                                           byte[] data, bool ignoreTimeouts)
        {
            // Holding the lock across both the send and the read stops another thread from writing
            // its command in between, which would hand this caller the wrong answer.
            lock (syncObject)
            {
                this.SendCommand(busAddress, nodeAddress, command, sCommand, data, ignoreTimeouts);
                return GetAnswer();
            }
        }

        public bool CommunicationOk()
        {
            // Only checks that the pipe object exists, not whether the connection is still alive.
            if (this.pipe != null)
            {
                return true;
            }
            return false;
        }

        private byte[] GetAnswer()
        {
            if (this.pipe != null)
            {
                // The whole 8-byte buffer is returned whenever Read reports any bytes, so a short
                // read leaves trailing zeros. Null is returned when nothing is read or there is no
                // pipe.
                byte[] tmp = new byte[8];

                if (this.pipe.Read(tmp, tmp.Length) > 0)
                {
                    return tmp;
                }
            }

            return null;
        }

        public void ChangeCommunicationParameters(bool checkTransmissionOfCmdParameters)
        {
        }


        protected virtual void Dispose(bool disposing)
        {
            // Only the managed pipe is released, and only on the explicit Dispose path.
            if (disposing && this.pipe != null)
            {
                pipe.Dispose();
            }
        }

        public void Dispose()
        {
            // Trace output is flushed before the pipe is released.
            Trace.Flush();
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }


    /// <summary>
    /// Each member delegates to the printer-port channel created in the constructor.
    /// </summary>
    public class CommunicateLikeCondorBaseOverNamedPipeServer : ICommunicateLikeCondorBase
    {
        ICommunicateLikeCondorBase m_comm;

        public CommunicateLikeCondorBaseOverNamedPipeServer(ushort portAddress)
        {
            // Uses the automatic communication option, with the given port address selecting the
            // printer port.
            m_comm = CommunicationFactory.GetCondorCommunicationChannelUsingPCPrinterPort(portAddress, EnCondorCommunicationOptions.Automatic);
        }

        public bool GetCommunicationStatus(out bool toolProtectionError)
        {
            return m_comm.GetCommunicationStatus(out toolProtectionError);
        }

        public void SendCommand(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, bool ignoreTimeouts)
        {
            m_comm.SendCommand(busAddress, nodeAddress, command, sCommand, data, ignoreTimeouts);
        }

        public byte[] SendCommandGetAnswer(BusAddress busAddress, byte nodeAddress, byte command, string sCommand,
                                           byte[] data, bool ignoreTimeouts)
        {
            return m_comm.SendCommandGetAnswer(busAddress, nodeAddress, command, sCommand, data, ignoreTimeouts);
        }

        public void SendCommandNoWait(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, TimeSpan lockTime)
        {
            m_comm.SendCommandNoWait(busAddress, nodeAddress, command, sCommand, data, lockTime);
        }

        public bool CommunicationOk()
        {
            return m_comm.CommunicationOk();
        }



        public void ChangeCommunicationParameters(bool checkTransmissionOfCmdParameters)
        {
            m_comm.ChangeCommunicationParameters(checkTransmissionOfCmdParameters);
        }
    }

}
