using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.CondorCommunicationShared;

namespace WELRORA.CondorCommunication
{
    public class NibbleBasedPortIo : IDisposable
    {
        #region constants

        /// <summary>
        /// HandShake bit commands.
        /// </summary>
        private const byte HANDSHAKE_BIT = 0x80; // bit 7

        /// <summary>
        /// Acknowledge bit
        /// </summary>
        private const byte ACK_BIT = 0x08;       // bit 3

        #endregion

        #region fields

        private readonly UInt64 portAddr;
        private readonly UInt64 dataAddr;
        private readonly UInt64 answerAddr;

        private IBasicPortIO portIO;

        /// <summary>
        /// Default handshake timeout (coulb be overriden by setting "handshakeTimeOutDefault_msecs" in settings file
        /// </summary>
        private TimeSpan handshakeTimeOutDefault = TimeSpan.FromMilliseconds(300.0);

        #endregion

        #region constructor

        /// <summary>
        /// Accesses the port through the given port IO implementation.
        /// </summary>
        /// 
        /// <param name="portAddr">Base address of the port.</param>
        public NibbleBasedPortIo(ulong portAddr, IBasicPortIO portIO)
        {
            Trace.WriteLine(String.Format("NibbleBasedPortIo(0x{0:X3} (={0}))", portAddr));
            this.portAddr = portAddr;
            this.portIO = portIO;

            // For example, base 0x378 gives data at 0x37A and answers at 0x379.
            dataAddr = portAddr + 0x2ul;
            answerAddr = portAddr + 0x1ul;

            // If the setting cannot be read, the 300 ms default stays and the error is only
            // traced.
            try
            {
                handshakeTimeOutDefault = TimeSpan.FromMilliseconds(Settings.Default.handshakeTimeOutDefault_msecs);
                Trace.WriteLine(String.Format("handshakeTimeOutDefault = {0}", handshakeTimeOutDefault));
            }
            catch (Exception exp)
            {
                Trace.WriteLine(Utils.DescribeException(exp));
            }
        }

        #endregion

        #region public methods

        protected byte PutSingleByteCommand(byte cmd)
        {
            // Monitor locks are reentrant, so callers that already hold syncObject can call in
            // here.
            lock (syncObject)
            {
                ///Step1
                portIO.WritePortByte(portAddr, (byte)(cmd | HANDSHAKE_BIT));

                /// Step2
                DateTime timeOut = DateTime.Now;

                byte answer;

                while (true)
                {
                    answer = portIO.ReadPortByte(answerAddr);
                    if ((answer & ACK_BIT) != 0)
                        break;

                    // Each wait phase has its own full timeout, so one command can take up to
                    // twice handshakeTimeOutDefault.
                    if (DateTime.Now > timeOut + handshakeTimeOutDefault)
                    {
                        throw new CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo("Condor communication timeout '" + handshakeTimeOutDefault.ToString() + "' waiting for ACK [H]");
                    }
                    Thread.Sleep(0);
                }   /// Wait until byte arrived from data bus 

                ///Step3
                portIO.WritePortByte(portAddr, cmd);

                /// Step4
                timeOut = DateTime.Now;
                while (true)
                {
                    answer = portIO.ReadPortByte(answerAddr);
                    if ((answer & ACK_BIT) == 0)
                        break;

                    if (DateTime.Now > timeOut + handshakeTimeOutDefault)
                    {
                        throw new CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo("Condor communication timeout '" + handshakeTimeOutDefault.ToString() + "' waiting for ACK [L]");
                    }
                    Thread.Sleep(0);
                }   /// Wait until byte arrived from data bus 

                // The answer is the upper four bits of the last status read, so it is always 0 to
                // 15.
                return (byte)(answer >> 4);
            }
        }

        protected byte SendNibble(byte cmd, byte dataNibble)
        {
            byte result;

            /// Lock access to the critical section.
            lock (syncObject)
            {
                // The data nibble goes out before the command so it is already in place when the
                // handshake starts.
                portIO.WritePortByte(dataAddr, dataNibble);    /// write data to sent port
                result = PutSingleByteCommand(cmd);         /// send the command
            }

            return result;
        }

        /// <summary>
        /// Static, so exchanges from every instance are serialized, even on different ports.
        /// </summary>
        protected static readonly object syncObject = new LockClass();
        internal class LockClass
        {
            public LockClass()
            {
            }
        }

        /// <summary>
        /// Reads byte of data from the Condor with retry mechnism.
        /// </summary>
        /// <param name="answerAddr"></param>
        /// <returns>High nibble of high byte is shifted by 4 bits to the left
        /// and low nibble of low byte lead byte passed to this method.</returns>
        protected byte GetByte(byte answerAddr)
        {
            int retryCntr = 0;
            byte result;
            while (true)
            {
                try
                {
                    result = GetByteWithoutRetry(answerAddr);
                }
                catch (CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo exp)
                {
                    Trace.WriteLine(Utils.DescribeException(exp));

                    // The first failure makes the counter 1, so this throws on the fourth failure:
                    // at most four attempts, 20 ms apart. Only handshake timeouts are retried;
                    // other exceptions pass straight out.
                    if (++retryCntr > 3)
                    {
                        throw new CondorDisconnectedException(exp.ErrorMsg.ErrorString);
                    }

                    Thread.Sleep(TimeSpan.FromMilliseconds(20.0));
                    continue;
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Reads byte of data from the Condor without retry mechnism.
        /// </summary>
        /// <param name="answerAddr"></param>
        /// <returns>High nibble of high byte is shifted by 4 bits to the left
        /// and low nibble of low byte lead byte passed to this method.</returns>
        private byte GetByteWithoutRetry(byte answerAddr)
        {
            byte result;

            lock (syncObject)
            {
                // The lock is held across both calls so no other exchange can slip in between the
                // two halves. The first command returns the high nibble and the next command code
                // the low one, e.g. 0xA and 0x5 give 0xA5. The parameter hides the answerAddr
                // field and is sent here as a command code.
                result = (byte)((PutSingleByteCommand(answerAddr) << 4) + PutSingleByteCommand((byte)(answerAddr + 1)));
            }

            return result;
        }

        #endregion

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                (portIO as IDisposable)?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
