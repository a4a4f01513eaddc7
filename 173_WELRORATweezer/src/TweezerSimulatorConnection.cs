using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading.Tasks;
using WELRORA.UtilsManaged;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// Channel to the tweezer that 005 (WELRORA.CoreTweezerSimulator) simulates on the pipe
    /// "simTweezer". The simulator reads one command per read of at most 1024 bytes and answers only
    /// EEPROM reads, with exactly the bytes asked for.
    /// </summary>
    public sealed class TweezerSimulatorConnection : ICommunicator, IDisposable
    {
        public const string PipeName = "simTweezer";
        private const int ConnectTimeoutMsecs = 500;
        private const int AnswerTimeoutMsecs = 2000;
        /// <summary>
        /// Where pipes carry bytes only (Mono), a command sent as a whole block of the simulator's read
        /// size stays one command per read; it ignores the zeros after the command.
        /// </summary>
        private const int CommandBlockSize = 1024;

        private readonly object syncObject = new object();
        private NamedPipeClientStream stream;

        private TweezerSimulatorConnection(NamedPipeClientStream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// null when no simulator serves the pipe.
        /// </summary>
        public static TweezerSimulatorConnection TryConnect()
        {
            try
            {
                return new TweezerSimulatorConnection(Connect());
            }
            catch (TimeoutException ex)
            {
                Trace.WriteLine(Utils.DescribeExpectedException(ex));
                return null;
            }
        }

        private static NamedPipeClientStream Connect()
        {
            var stream = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            try
            {
                stream.Connect(ConnectTimeoutMsecs);
                return stream;
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A command left unanswered closes the connection; the next command connects again (the
        /// simulator then waits for a new client).
        /// </summary>
        public byte[] WriteFile(byte[] cmd, bool getAnswer)
        {
            lock (syncObject)
            {
                if (stream == null)
                {
                    stream = Connect();
                }
                byte[] block = new byte[Math.Max(CommandBlockSize, cmd.Length)];
                cmd.CopyTo(block, 0);
                stream.Write(block, 0, block.Length);
                stream.Flush();
                if (!getAnswer)
                {
                    return null;
                }

                int expected = cmd[0] == (byte)TweezerCommands.ReadEeprom ? (cmd[4] << 8) + cmd[5] : 1;
                byte[] buffer = new byte[Math.Max(expected, 64)];
                int received = 0;
                do
                {
                    Task<int> read = stream.ReadAsync(buffer, received, buffer.Length - received);
                    if (!read.Wait(AnswerTimeoutMsecs) || read.Result == 0)
                    {
                        stream.Dispose();
                        stream = null;
                        throw new TweezerException(string.Format("The tweezer simulator did not answer {0}", (TweezerCommands)cmd[0]), ApplicationErrors.NoTweezerConnected);
                    }
                    received += read.Result;
                }
                while (received < expected);

                byte[] answer = new byte[received];
                Array.Copy(buffer, answer, received);
                return answer;
            }
        }

        public void Dispose()
        {
            lock (syncObject)
            {
                stream?.Dispose();
                stream = null;
            }
        }
    }
}
