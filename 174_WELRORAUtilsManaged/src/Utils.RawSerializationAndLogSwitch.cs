using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The bytes of a struct as it is marshalled (its StructLayout), e.g. an EEPROM image.
        /// </summary>
        public static byte[] RawSerialize(object anything)
        {
            int rawSize = Marshal.SizeOf(anything);
            byte[] rawData = new byte[rawSize];
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            try
            {
                Marshal.StructureToPtr(anything, buffer, false);
                Marshal.Copy(buffer, rawData, 0, rawSize);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return rawData;
        }

        /// <summary>
        /// The struct of type anyType read from rawData; fewer bytes than the struct's size give null.
        /// </summary>
        public static object RawDeserialize(byte[] rawData, Type anyType)
        {
            int rawSize = Marshal.SizeOf(anyType);
            if (rawSize > rawData.Length)
            {
                return null;
            }
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            try
            {
                Marshal.Copy(rawData, 0, buffer, rawSize);
                return Marshal.PtrToStructure(buffer, anyType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// True when item is one of the elements of set.
        /// </summary>
        public static bool IsElementOf<T>(T[] set, T item)
        {
            return Array.IndexOf(set, item) >= 0;
        }

        /// <summary>
        /// A copy of a serializable object that shares nothing with the original.
        /// </summary>
        public static T DeepCopy<T>(T source)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Message of the exception and of its inner exception, one per line.
        /// </summary>
        public static string ExceptionToString2Levels(this Exception exception)
        {
            if (exception.InnerException == null)
            {
                return exception.Message;
            }
            return exception.Message + Environment.NewLine + exception.InnerException.Message;
        }

        /// <summary>
        /// Sends the trace from now on to logFile (as <see cref="SetupLogging"/> does to a file of its
        /// own choosing), in place of the file used so far; append keeps what logFile already holds.
        /// </summary>
        public static void InitLoggingSwitchLogfile(string logFile, bool append)
        {
            var previous = Trace.Listeners["WELRORA"];
            if (previous != null)
            {
                Trace.Listeners.Remove(previous);
                previous.Dispose();
            }
            Trace.Listeners.Add(new TextWriterTraceListener(new StreamWriter(logFile, append), "WELRORA"));
            Trace.AutoFlush = true;
            Trace.WriteLine(Timestamp + " Logging to '" + logFile + "'");
        }
    }
}
