using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// A second, lighter line that separates sections of the log.
        /// </summary>
        public static string Separator2 { get; } = new string('-', 80);

        /// <summary>
        /// The server end of a local named pipe for one client (the simulators serve their program on
        /// one). Windows pipes carry messages, one per write; elsewhere (Mono) pipes carry bytes only.
        /// </summary>
        public static NamedPipeServerStream GetNamedPipeServerStream(string pipeName, int inBufferSize, int outBufferSize, PipeOptions options)
        {
            var mode = Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte;
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, mode, options, inBufferSize, outBufferSize);
        }

        /// <summary>
        /// Disposes each one that is not null; a failing Dispose is handled and does not stop the others.
        /// </summary>
        public static void SafeDispose(IEnumerable<IDisposable> disposables)
        {
            foreach (var disposable in disposables.Where(d => d != null))
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception ex)
                {
                    HandleException(ex, false);
                }
            }
        }

        public static void SafeDispose(IDisposable disposable)
        {
            SafeDispose(new[] { disposable });
        }

        /// <summary>
        /// Inserts the current date and time before the extension, e.g. "TW2_123.xml" becomes
        /// "TW2_123_20240131_174501.xml", so each backup gets a file of its own.
        /// </summary>
        public static string InsertDateTime(string fileName)
        {
            string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            return Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty,
                Path.GetFileNameWithoutExtension(fileName) + "_" + stamp + Path.GetExtension(fileName));
        }

        /// <summary>
        /// The file name without directory and without all its extensions, e.g. "data.xml.gz" gives "data".
        /// </summary>
        public static string GetFileNameWithoutMultipleExtensions(string fileName)
        {
            string name = Path.GetFileName(fileName);
            int firstDot = name.IndexOf('.');
            return firstDot < 0 ? name : name.Substring(0, firstDot);
        }

        /// <summary>
        /// Opens the log file of this run (see <see cref="SetupLogging"/>), or else the newest one in
        /// <see cref="LogDirectory"/>, with the program associated with it.
        /// </summary>
        public static void ViewLogfile()
        {
            Trace.Flush();
            string path = ((Trace.Listeners["WELRORA"] as TextWriterTraceListener)?.Writer as StreamWriter)?.BaseStream is FileStream file
                ? file.Name
                : Directory.Exists(LogDirectory) ? new DirectoryInfo(LogDirectory).GetFiles("*.log").OrderBy(f => f.LastWriteTime).LastOrDefault()?.FullName : null;
            if (path == null)
            {
                ReportProgress("There is no log file yet");
                return;
            }
            LaunchByExtension(path);
        }
    }
}
