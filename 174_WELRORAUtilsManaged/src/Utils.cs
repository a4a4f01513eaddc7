using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using WELRORA.NuGet.BinaryUtilities;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The program's shared helpers: error handling and reporting, progress, logging set-up, files,
    /// windows and conversions.
    /// </summary>
    public static partial class Utils
    {
        #region errors and progress

        /// <summary>
        /// Raised for every handled or reported error that the user is to see; the main windows show
        /// it in their status bar or a message box.
        /// </summary>
        public static event EventHandler<ApplicationExceptionEventArgs> ApplicationExceptionOccurred;

        /// <summary>
        /// Raised by <see cref="ReportProgress(int, string)"/>; the text is the event's UserState.
        /// </summary>
        public static event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Logs the exception with its full description and, unless <paramref name="showMessage"/>
        /// is false, hands it to the user through <see cref="ApplicationExceptionOccurred"/>.
        /// </summary>
        public static void HandleException(this Exception ex, bool showMessage = true)
        {
            if (ex == null)
                return;
            Trace.WriteLine(Timestamp + " HandleException: " + DescribeException(ex));
            var welroraException = ex as WELRORAApplicationException;
            if (showMessage && (welroraException == null || welroraException.ShowInMessageBox))
                RaiseApplicationExceptionOccurred(ex);
        }

        /// <summary>
        /// For errors the program expects: logs only the message, not the stack, and hands it to the
        /// user only when <paramref name="displayMessageToUser"/> is true.
        /// </summary>
        public static void HandleExpectedException(this Exception ex, bool log = true, bool displayMessageToUser = false)
        {
            if (ex == null)
                return;
            if (log)
                Trace.WriteLine(Timestamp + " Expected exception: " + ex.GetType().Name + ": " + ex.Message);
            if (displayMessageToUser)
                RaiseApplicationExceptionOccurred(ex);
        }

        /// <summary>
        /// Reports an error to the user without treating it as a failure of the caller.
        /// </summary>
        public static void ReportError(Exception ex, bool log = true, bool showInMessageBox = true)
        {
            if (ex == null)
                return;
            if (log)
                Trace.WriteLine(Timestamp + " ReportError: " + ex.GetType().Name + ": " + ex.Message);
            if (showInMessageBox)
                RaiseApplicationExceptionOccurred(ex);
        }

        private static void RaiseApplicationExceptionOccurred(Exception ex)
        {
            var applicationException = ex as ApplicationException ?? new WELRORAApplicationException(ex.Message, ex);
            ApplicationExceptionOccurred?.Invoke(null, new ApplicationExceptionEventArgs(applicationException));
        }

        /// <summary>
        /// The exception's type, message, the program's error category and number, and the same for
        /// each inner exception, followed by the stack trace.
        /// </summary>
        public static string DescribeException(this Exception ex)
        {
            if (ex == null)
                return string.Empty;
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e != ex)
                    sb.Append(" ---> ");
                sb.Append(e.GetType().FullName).Append(": ").Append(e.Message);
                if (e is WELRORAApplicationException w)
                    sb.AppendFormat(CultureInfo.InvariantCulture, " [{0} {1}, {2}]", w.ErrorCategory, w.ErrorNumber, w.ErrorSeverity);
            }
            if (ex.StackTrace != null)
                sb.AppendLine().Append(ex.StackTrace);
            return sb.ToString();
        }

        public static void ReportProgress(string description)
        {
            ReportProgress(0, description);
        }

        public static void ReportProgress(int percentage, string description)
        {
            ProgressChanged?.Invoke(null, new ProgressChangedEventArgs(percentage, description));
        }

        #endregion

        #region logging

        /// <summary>
        /// Time of day with milliseconds and the managed thread id, the prefix of every log line.
        /// </summary>
        public static string Timestamp
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "{0,8} {1,4}", DateTime.Now.ToString("HH:mm:ss:fff", CultureInfo.InvariantCulture),
                    Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// The folder of the program's data: its log files and backups go below it.
        /// </summary>
        public static string BaseDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string LogDirectory
        {
            get { return Path.Combine(BaseDir, "Logs"); }
        }

        /// <summary>
        /// Sends the trace of this run to a new file in <see cref="LogDirectory"/> named after the
        /// program and the start time, in place of the file of an earlier call.
        /// </summary>
        public static void SetupLogging()
        {
            Directory.CreateDirectory(LogDirectory);
            string program = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            string fileName = Path.Combine(LogDirectory, string.Format(CultureInfo.InvariantCulture, "{0}_{1:yyyyMMdd_HHmmss}.log", program, DateTime.Now));
            var previous = Trace.Listeners["WELRORA"];
            if (previous != null)
            {
                Trace.Listeners.Remove(previous);
                previous.Dispose();
            }
            Trace.Listeners.Add(new TextWriterTraceListener(fileName, "WELRORA"));
            Trace.AutoFlush = true;
            Trace.WriteLine(Timestamp + " Logging to '" + fileName + "'");
        }

        /// <summary>
        /// Deletes the log files older than <paramref name="daysToKeep"/> days, then sets up logging.
        /// </summary>
        public static void SetupLoggingWithCleaning(int daysToKeep = 30)
        {
            if (Directory.Exists(LogDirectory))
                foreach (var file in Directory.GetFiles(LogDirectory, "*.log"))
                    if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-daysToKeep))
                        try
                        {
                            File.Delete(file);
                        }
                        catch (IOException ex)
                        {
                            HandleExpectedException(ex);
                        }
            SetupLogging();
        }

        public static void LogStartBackgroundTask(string functionBackgroundTask = null, string functionName = "")
        {
            if (functionBackgroundTask != null && Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = functionBackgroundTask;
            Trace.WriteLine(Timestamp + (functionBackgroundTask != null
                ? string.Format(" Background task '{0}' started from {1}", functionBackgroundTask, functionName)
                : string.Format(" Background task started from {0}", functionName)));
        }

        public static void LogStartBackgroundTask(object classType, string functionBackgroundTask, string functionName)
        {
            LogStartBackgroundTask(functionBackgroundTask, classType.GetType().Name + "." + functionName);
        }

        /// <summary>
        /// Logs an operator's action: the class and the handler that ran.
        /// </summary>
        public static void OperatorLogSend(object classType, string name)
        {
            OperatorLogSend(classType.GetType().Name + "." + name);
        }

        public static void OperatorLogSend(string action)
        {
            Trace.WriteLine(Timestamp + " < Operator." + action);
        }

        #endregion

        #region message boxes

        /// <summary>
        /// The message boxes of the program; replaceable so that a caller can answer them.
        /// </summary>
        public static MessageBoxImplementation MessageBoxImpl { get; set; } = new MessageBoxImplementation();

        #endregion

        #region files and processes

        public static XmlWriterSettings MyXmlWriterSettings
        {
            get { return new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }; }
        }

        public static string GetTempDirectory()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// A new, unused file name in the temporary folder with the given extension (".xml").
        /// </summary>
        public static string GetTempFileName(string extension)
        {
            return Path.Combine(GetTempDirectory(), Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// The type among <paramref name="possibleTypes"/> whose XML root element name is the root
        /// element of the file, or null.
        /// </summary>
        public static Type GetTypeFromFile(string fileName, System.Collections.Generic.IEnumerable<Type> possibleTypes)
        {
            string rootName;
            using (var reader = XmlReader.Create(fileName))
            {
                reader.MoveToContent();
                rootName = reader.LocalName;
            }
            return possibleTypes.FirstOrDefault(t =>
                (t.GetCustomAttributes(typeof(System.Xml.Serialization.XmlRootAttribute), true).FirstOrDefault() as System.Xml.Serialization.XmlRootAttribute)?.ElementName == rootName
                || t.Name == rootName);
        }

        /// <summary>
        /// Opens a file or address with the program the system associates with it.
        /// </summary>
        public static void LaunchUrl(string url, bool waitForExit)
        {
            using (var process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }))
                if (waitForExit)
                    process?.WaitForExit();
        }

        #endregion

        #region conversions

        public static string byteArray2a(byte[] ba)
        {
            return UtilsDataConversion.ByteArray2A(ba);
        }

        public static string bytes2string(byte[] ba, int startpos, int length)
        {
            return UtilsDataConversion.Bytes2String(ba, startpos, length);
        }

        public static void string2bytes(byte[] ba, int startpos, int length, string s, byte fillCharacter)
        {
            UtilsDataConversion.String2Bytes(ba, startpos, length, s, fillCharacter);
        }

        /// <summary>
        /// The text of UTF-8 bytes, a byte order mark skipped.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        public static int clip(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Drops every occurrence of <paramref name="s"/> after the first one.
        /// </summary>
        public static string Remove2ndOccurance(string value, string s)
        {
            int first = value.IndexOf(s, StringComparison.Ordinal);
            if (first < 0 || string.IsNullOrEmpty(s))
                return value;
            int rest = first + s.Length;
            return value.Substring(0, rest) + value.Substring(rest).Replace(s, string.Empty);
        }

        static readonly DateTime buildEpoch = new DateTime(2000, 1, 1);

        /// <summary>
        /// The build and revision numbers of a version stamp: days since 1 January 2000 and half the
        /// seconds since midnight.
        /// </summary>
        public static void DateTimeToBuildAndRevisionNumber(DateTime dateTime, out int build, out int revision)
        {
            build = (int)(dateTime.Date - buildEpoch).TotalDays;
            revision = (int)(dateTime.TimeOfDay.TotalSeconds / 2);
        }

        public static DateTime BuildAndRevisionToDateTime(int build, int revision)
        {
            return buildEpoch.AddDays(build).AddSeconds(2.0 * revision);
        }

        #endregion

        #region images

        public static byte[] ImageToByteArray(System.Drawing.Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The encoder for a file extension (".png", "jpg", ...), or null for an unknown one.
        /// </summary>
        public static BitmapEncoder ExtensionToBitmapEncoder(string extension, int qualityLevel)
        {
            switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "png": return new PngBitmapEncoder();
                case "jpg":
                case "jpeg": return new JpegBitmapEncoder { QualityLevel = qualityLevel };
                case "bmp": return new BmpBitmapEncoder();
                case "gif": return new GifBitmapEncoder();
                case "tif":
                case "tiff": return new TiffBitmapEncoder();
                case "wmp": return new WmpBitmapEncoder { ImageQualityLevel = qualityLevel / 100f };
                default: return null;
            }
        }

        #endregion

        #region windows

        /// <summary>
        /// Gives a window the owner's look: its owner, icon, font and resources.
        /// </summary>
        public static void CopyWindowStyle(this Window window, Window owner)
        {
            if (window == null || owner == null)
                return;
            if (!ReferenceEquals(window, owner) && owner.IsLoaded)
                window.Owner = owner;
            window.Icon = owner.Icon;
            window.FontFamily = owner.FontFamily;
            window.FontSize = owner.FontSize;
            window.Resources.MergedDictionaries.Add(owner.Resources);
        }

        /// <summary>
        /// The window's position, size and state, to restore it later.
        /// </summary>
        public static byte[] SerializeWindowPlacement(Window window)
        {
            if (window == null)
                return null;
            var bounds = window.RestoreBounds.IsEmpty ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            string text = string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", bounds, window.WindowState, window.Topmost);
            return Encoding.UTF8.GetBytes(text);
        }

        #endregion

        #region USB events (WMI)

        public static ManagementEventWatcher StartListeningForUsbInsertedEvents()
        {
            return new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'"));
        }

        public static ManagementEventWatcher StartListeningForUsbDeletedEvents()
        {
            return new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'"));
        }

        /// <summary>
        /// Reads "VID_xxxx" and "PID_xxxx" of the device in a plug event; a device id without an
        /// interface part ("MI_") is the whole device.
        /// </summary>
        public static bool GetPidVid(EventArrivedEventArgs e, bool removed, out string vid, out string pid, out bool wholeDevice)
        {
            vid = pid = null;
            wholeDevice = false;
            var instance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            var deviceId = instance?["DeviceID"] as string;
            if (deviceId == null)
                return false;
            var match = Regex.Match(deviceId, @"(VID_[0-9A-Fa-f]{4}).*(PID_[0-9A-Fa-f]{4})");
            if (!match.Success)
                return false;
            vid = match.Groups[1].Value;
            pid = match.Groups[2].Value;
            wholeDevice = deviceId.IndexOf("MI_", StringComparison.OrdinalIgnoreCase) < 0;
            return true;
        }

        #endregion
    }
}
