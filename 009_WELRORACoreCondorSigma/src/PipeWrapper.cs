using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading;

using WELRORA.UtilsManaged;

using DataReceivedEventArgs = WELRORA.UtilsManaged.DataReceivedEventArgs;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Encapsulation of .NET library section "System.IO.Pipes"
    /// </summary>
    public class PipeWrapper: IReadFileWriteFileAsync, IDataSender, IDisposable
    {
        private NamedPipeClientStream stream;

        private readonly string pipeName;
  
        private bool _disposed;

        /// <summary>
        /// Raised for every message read from the pipe
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Constructor of PipeWrapper
        /// </summary>
        public PipeWrapper(ThreadPriority threadPriority, string computer, string pipeName)
        {
            this.pipeName = pipeName;
            // Asynchronous lets the background reader block on Read while WriteFile runs on other
            // threads.
            stream = new NamedPipeClientStream(computer, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            // Throws TimeoutException if the server does not answer within 500 ms, so the
            // constructor fails and no reader thread is started.
            stream.Connect((int)TimeSpan.FromSeconds(0.5).TotalMilliseconds);
            // ReadMode can only be set after Connect. In message mode a message longer than 1024
            // bytes arrives in several DataReceived calls. Message mode exists only on Windows;
            // elsewhere (Mono) a read returns the bytes of several messages back to back.
            stream.ReadMode = Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte;

            // A background thread does not keep the process alive when it exits.
            new Thread(ReadIncomingData) { IsBackground = true, Priority = threadPriority, Name = "threadReadIncomingData" }.Start();
        }

        /// <summary>
        /// Write the bytes to the pipe
        /// </summary>
        public void WriteFile(byte[] bytes)
        {
            // Once disposed, stream is null and writes are silently dropped.
            stream?.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads incoming data from the pipe and raises DataReceived
        /// </summary>
        private void ReadIncomingData()
        {
            Trace.WriteLine(Utils.Timestamp + " Awaiting incoming data");

            while (stream != null)
            {
                try
                {
                    // The data is copied into a buffer of the exact size, so each handler receives
                    // only the bytes that were read.
                    byte[] _buffer = new byte[1024];
                    int count = stream.Read(_buffer, 0, _buffer.Length);

                    byte[] buffer = new byte[count];
                    Array.Copy(_buffer, buffer, buffer.Length);

                    // A read of 0 bytes means the server closed the pipe; the thread ends and no
                    // event is raised.
                    if (count == 0)
                    {
                        Trace.WriteLine("0 bytes returned");
                        break;
                    }

                    DataReceived?.Invoke(this, new DataReceivedEventArgs(buffer));

                }
                catch (ObjectDisposedException exception)
                {
                    // Dispose on another thread closes the stream under a blocking Read; this is
                    // the normal way to stop the thread.
                    Utils.HandleExpectedException(exception, true, false);
                    break;
                }
                catch (Exception exception)
                {
                    // Other errors are logged and the loop retries; a fault that persists could
                    // keep the loop spinning.
                    Utils.HandleException(exception, false);
                }
            }

            Trace.WriteLine(Utils.Timestamp + "  ReadIncomingData has ended (gracefully)");
        }

        /// <summary>
        /// The actual dispose method!
        /// 
        /// Depending who calls:
        /// Using => disposing == true
        /// Anyone else's destructor => disposing == false
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Trace.Flush();

            if (!_disposed)
            {
                if (disposing) // loose managed resources
                {
                    // stream is read by the reader thread without locking; setting it to null also
                    // ends its loop.
                    stream.Dispose();
                    stream = null;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// The public dispose method - may be called more than once
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // No need to complete the finalization process for this object, since Dispose has been called.
            GC.SuppressFinalize(this); 
        }
    }  
}
