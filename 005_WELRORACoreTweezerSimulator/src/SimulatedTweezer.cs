/*
 * Simulates a tweezer device on the server side of a named pipe. The constructor creates the pipe,
 * prepares an EEPROM image directory and starts a background thread. That thread waits for a
 * client, reads messages into a fixed buffer and hands each one to Parse. Parse treats the first
 * byte as a command and acts only on ReadEeprom: it copies bytes from the in-memory eeprom array
 * and sends them back through SendData on the same pipe. The one stream is shared by the reading
 * thread and the send path, and Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using WELRORA.Tweezer;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreTweezerSimulator
{
    public class SimulatedTweezer : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        /// <summary>
        /// Sizes passed to the pipe server, also reused as the receive buffer length, so one read
        /// takes at most 1024 bytes.
        /// </summary>
        const int inBufferSize = 1024;
        const int outBufferSize = 1024;

        private NamedPipeServerStream NamedPipeServerStream()
        {
            var rv = Utils.GetNamedPipeServerStream("simTweezer", inBufferSize, outBufferSize, PipeOptions.None);

            Trace.WriteLine($" TransmissionMode = {rv.TransmissionMode}");

            return rv;
        }

        /// <summary>
        /// The single pipe server, created once in the constructor; the simulation thread reads
        /// from it and SendData writes to it.
        /// </summary>
        NamedPipeServerStream stream;
        /// <summary>
        /// Simulated EEPROM contents that ReadEeprom requests are served from, covering addresses 0
        /// to 1023.
        /// </summary>
        byte[] eeprom = new byte[1024];

        public SimulatedTweezer()
        {
            // The pipe must exist before the thread starts, because the thread uses it straight
            // away.
            stream = NamedPipeServerStream();

            eepromImageDir = System.IO.Path.Combine(Utils.BaseDir, "eepromImages");
            Utils.CreateDirectories(eepromImageDir);

            StartSimulationThread();
        }

        private void StartSimulationThread()
        {
            // A background thread does not keep the process alive once the application's
            // foreground threads end.
            threadSimulation = new Thread(SimulationThread)
            {
                IsBackground = true,
                Name = "SimulationThread",
            };

            threadSimulation.Start();
        }

        Thread threadSimulation;
        /// <summary>
        /// Thread entry point. ObjectDisposedException means Dispose closed the pipe and is logged
        /// as shutdown. Any other exception that escapes ends the thread for good, so the user is
        /// told to restart.
        /// </summary>
        private void SimulationThread()
        {
            try
            {
                SimulationThread(stream);
            }
            catch (ObjectDisposedException exc)
            {
                Utils.HandleException(exc);
                Trace.WriteLine("Application is being closed");
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
                Utils.ReportProgress(exc.Message + Environment.NewLine + "Restart this simulation");
            }
        }

        private string eepromImageDir;

        void StartSimulation()
        {
        }

        void StopSimulation()
        {
        }

        void SuspendSimulation()
        {
        }

        void ResumeSimulation()
        {
        }

        /// <summary>
        /// The outer loop survives IOExceptions: after a half-second pause it waits again for a
        /// client on the same server stream. The inner loop handles one read at a time.
        /// </summary>
        void SimulationThread(NamedPipeServerStream stream)
        {
            while (true)
            {
                try
                {
                    Utils.ReportProgress("Wait for connection");
                    stream.WaitForConnection();

                    Utils.ReportProgress("Connected");
                    StartSimulation();

                    Trace.WriteLine($" TransmissionMode = {stream.TransmissionMode}");
                    Trace.WriteLine($" ReadMode         = {stream.ReadMode}");

                    byte[] buffer = new byte[inBufferSize];

                    while (true)
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);

                        // A zero-byte read means the client closed its end. The server disconnects
                        // and waits on the same stream for the next client instead of creating a
                        // new one.
                        if (n == 0)
                        {
                            stream.Disconnect();
                            StopSimulation();

                            Utils.ReportProgress("Wait for renewed connection");
                            stream.WaitForConnection();

                            Utils.ReportProgress("Connected");
                            Trace.WriteLine(Utils.Separator2 + Environment.NewLine);
                            ResumeSimulation();
                            continue;
                        }

                        // The whole buffer is passed on; Parse takes the command from byte 0 and
                        // any parameters from the bytes after it.
                        Parse(buffer);

                        // Only a pipe in message mode knows message ends (byte mode, as under Mono,
                        // throws on IsMessageComplete).
                        if (n > 0 && stream.ReadMode == PipeTransmissionMode.Message && !stream.IsMessageComplete)
                            continue;
                    }
                }
                catch (IOException exc)
                {
                    Utils.ReportProgress(exc.Message + ": Waiting for renewed connection (not yet tested)");
                    Utils.HandleExpectedException(exc, true);
                    Thread.Sleep(TimeSpan.FromSeconds(0.5));
                }
            }
        }

        /// <summary>
        /// Each call builds a new view bound to this instance, so several views can share one
        /// simulator.
        /// </summary>
        public UIElement GetUIElementSimulator()
        {
            var rv = new UserControlSimulatedTweezer(this);
            return rv;
        }

        private void Parse(byte[] bytes)
        {
            int index = 0;
            // Byte 0 selects the command; values with no matching case reach default and are
            // ignored after logging.
            TweezerCommands cmd = (TweezerCommands)bytes[index++];

            LogReceive(cmd.ToString());

            switch (cmd)
            {
                case TweezerCommands.WriteImageEeprom:
                    break;
                case TweezerCommands.WriteConstEeprom:
                    break;
                case TweezerCommands.SpiSetConfig:
                    break;
                case TweezerCommands.PwmSetConfig:
                    break;
                case TweezerCommands.TxSetup:
                    break;
                case TweezerCommands.TxTransmit:
                    break;

                case TweezerCommands.Reply:
                    break;
                case TweezerCommands.Ack:
                    break;
                case TweezerCommands.ErrorFormat:
                    break;

                case TweezerCommands.ReadVersion:
                    break;

                case TweezerCommands.Stop:
                    break;
                case TweezerCommands.Reset:
                    break;
                case TweezerCommands.Invalidate:
                    break;

                // Request layout is six bytes: command, device, offset high, offset low, length
                // high, length low.
                case TweezerCommands.ReadEeprom:
                    byte device;
                    ushort sourceoffset; //EEPROM source offset
                    ushort length;       //EEPROM source length (bytes)
                    device = bytes[index++];
                    // Offset and length are big-endian; for example, bytes 0x01, 0x20 give (1 <<
                    // 8) + 0x20 = 288.
                    sourceoffset = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                    length = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                    HandleGenericReadEeprom(device, sourceoffset, length);
                    break;

                case TweezerCommands.ReadImageEeprom:
                    break;

                case TweezerCommands.ReadHwParameters:
                    break;
                case TweezerCommands.ReadFwParameters:
                    break;

                case TweezerCommands.ReadFifo:
                    break;
                case TweezerCommands.GetFifoCount:
                    break;
                case TweezerCommands.ReadStatus:
                    break;
                default:
                    break;
            }
        }

        private void HandleGenericReadEeprom(byte device, ushort address, ushort length)
        {
            // device is only logged; every device reads from the same eeprom array.
            LogReceive($"{nameof(HandleGenericReadEeprom)}(device = {device}, address = {address}, length = {length})");

            byte[] data = new byte[length];
            // Copies length bytes starting at address; for example, address 288 with length 16
            // returns eeprom[288] to eeprom[303].
            Array.Copy(eeprom, address, data, 0, length);
            SendData(data);
        }

        void SendData(List<byte> data)
        {
            SendData(data.ToArray());
        }

        /// <summary>
        /// Send path for request handlers. Write failures on a closed or abandoned pipe are
        /// swallowed, so a vanished client does not stop the reading thread.
        /// </summary>
        void SendData(byte[] bytes)
        {
            LogSend(Utils.byteArray2a(bytes));

            try
            {
                WriteFile(bytes);
            }
            catch (InvalidOperationException)
            {
                // Thrown in case of an attempt to send messages on a closed pipe
                // ignore
            }
            catch (IOException)
            {
                // Thrown in case of an attempt to send messages after the remote partner ends the pipe
                // ignore
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void WriteFile(byte[] data)
        {
            // Writes directly to the shared server stream on the caller's thread, which is the
            // simulation thread for replies triggered by Parse.
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// '&gt;' marks outgoing and '&lt;' incoming trace lines, each prefixed with a timestamp.
        /// </summary>
        static void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > " + msg );
        }

        static void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < " + msg );
        }

        #region IDisposable Support
        private bool _disposed = false; //  To detect redundant calls

        /// <summary>
        /// _disposed is set only on the disposing path, so repeated Dispose calls close the stream
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Any later use of the stream by the simulation thread throws
                    // ObjectDisposedException, which SimulationThread logs as the application
                    // closing.
                    Utils.SafeDispose(new IDisposable[] { stream });

                    _disposed = true;
                }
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
