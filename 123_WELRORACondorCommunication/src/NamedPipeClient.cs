using System;
using System.IO.Pipes;

namespace WELRORA.CondorCommunicationShared
{
    /// <summary>
    /// Client end of a named pipe to a Condor (simulator) that serves commands on it.
    /// </summary>
    public class NamedPipeClient : IDisposable
    {
        /// <summary>
        /// Connect fails (TimeoutException) when no server answers within this time.
        /// </summary>
        private const int ConnectTimeoutMsecs = 2000;

        private readonly NamedPipeClientStream stream;

        /// <param name="computer">"." for this computer</param>
        public NamedPipeClient(string computer, string pipeName)
        {
            stream = new NamedPipeClientStream(computer, pipeName, PipeDirection.InOut);
        }

        public void Connect()
        {
            stream.Connect(ConnectTimeoutMsecs);
        }

        public void Write(byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads what has arrived, at most count bytes; returns the number read (0 when the
        /// server has closed the pipe).
        /// </summary>
        public int Read(byte[] buffer, int count)
        {
            return stream.Read(buffer, 0, count);
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
