using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The object of <paramref name="type"/> stored as XML in UTF-8 bytes (as written by
        /// <see cref="ByteArrayFromObject"/>); null for null or empty bytes.
        /// </summary>
        public static object GetObjectFromByteArray(byte[] data, Type type)
        {
            if (data == null || data.Length == 0)
                return null;
            using (var stream = new MemoryStream(data))
                return new XmlSerializer(type).Deserialize(stream);
        }

        /// <summary>
        /// The object written as XML in UTF-8 bytes; null for null.
        /// </summary>
        public static byte[] ByteArrayFromObject(IXmlSerializable value)
        {
            if (value == null)
                return null;
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Runs the action and traces how long it took.
        /// </summary>
        public static void Time(Action action, string name = null)
        {
            var watch = Stopwatch.StartNew();
            action();
            watch.Stop();
            Trace.WriteLine(Timestamp + string.Format(" {0} took {1} ms", name ?? action.Method.Name, watch.ElapsedMilliseconds));
        }

        /// <summary>
        /// Starts a new log file (see <see cref="SetupLogging"/>) when the current one was created
        /// longer than <paramref name="age"/> ago.
        /// </summary>
        public static void StartNewLogfileIfOlderThen(TimeSpan age)
        {
            var listener = Trace.Listeners["WELRORA"] as TextWriterTraceListener;
            var file = ((listener?.Writer as StreamWriter)?.BaseStream as FileStream)?.Name;
            if (file != null && DateTime.Now - File.GetCreationTime(file) > age)
                SetupLogging();
        }
    }
}
