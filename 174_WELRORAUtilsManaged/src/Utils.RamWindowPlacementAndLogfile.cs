using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Whether messages may also be spoken (set in the tester's settings screen).
        /// </summary>
        public static bool EnableSpeechSynthesis { get; set; }

        /// <summary>
        /// A white background that lets what lies beneath show through by half (busy overlays).
        /// Made on each use: a static field of a WPF type would keep Utils from loading where WPF
        /// is absent (Mono).
        /// </summary>
        public static Brush HalfTransparent => CreateHalfTransparent();

        private static Brush CreateHalfTransparent()
        {
            var brush = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// True when the list exists and holds at least <paramref name="minimalNumberOfElements"/> elements.
        /// </summary>
        public static bool HasMinimalElements<T>(this IList<T> list, int minimalNumberOfElements) =>
            list != null && list.Count >= minimalNumberOfElements;

        /// <summary>
        /// The objects that implement <typeparamref name="T"/>, in the given order (nulls and others skipped).
        /// </summary>
        public static List<T> GetInterfaceImplementers<T>(IEnumerable<object> candidates) where T : class =>
            candidates.OfType<T>().ToList();

        /// <summary>
        /// Rounds to the given number of significant digits, e.g. (1234.5, 2) gives 1200.
        /// </summary>
        public static double LimitNumberOfSignificantDigits(double value, int significantDigits)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return value;
            }
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - significantDigits);
            return Math.Round(value / scale) * scale;
        }

        /// <summary>
        /// True when both arrays exist and hold the same bytes.
        /// </summary>
        public static bool TryArraysEqual(byte[] first, byte[] second) =>
            first != null && second != null && first.SequenceEqual(second);

        public static bool IsAscii(byte value) => value < 0x80;

        /// <summary>
        /// The most recently written file in the directory that matches the pattern, or null when
        /// there is none (or no such directory).
        /// </summary>
        public static string GetNewestFile(string directory, string searchPattern)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return null;
            }
            return new DirectoryInfo(directory).GetFiles(searchPattern)
                                               .OrderByDescending(f => f.LastWriteTimeUtc)
                                               .Select(f => f.FullName)
                                               .FirstOrDefault();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        /// <summary>
        /// The physical memory of the PC in bytes (Windows).
        /// </summary>
        public static double GetAmountOfRam()
        {
            var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
            if (!GlobalMemoryStatusEx(ref status))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            return status.ullTotalPhys;
        }

        /// <summary>
        /// The text framed by lines naming it, so it stands out in the log.
        /// </summary>
        public static string MakeStandout(string title, string text)
        {
            var line = new string('*', 20);
            return string.Join(Environment.NewLine, $"{line} {title} {line}", text, $"{line} end of {title} {line}");
        }

        /// <summary>
        /// Where and how the window is placed on the screen now.
        /// </summary>
        public static WINDOWPLACEMENT GetWindowPlacement(Window window) =>
            HelperWINDOWPLACEMENT.BytesToWindowPlacement(SerializeWindowPlacement(window));

        /// <summary>
        /// Puts a window back where <see cref="GetWindowPlacement"/> found it; an empty normal
        /// position leaves its bounds as they are.
        /// </summary>
        public static void RestoreWindowPlacement(Window window, WINDOWPLACEMENT placement)
        {
            if (window == null)
                return;
            RECT r = placement.normalPosition;
            if (r.Right > r.Left && r.Bottom > r.Top)
            {
                window.Left = r.Left;
                window.Top = r.Top;
                window.Width = r.Right - r.Left;
                window.Height = r.Bottom - r.Top;
            }
            window.WindowState = placement.showCmd == 3 ? WindowState.Maximized : placement.showCmd == 2 ? WindowState.Minimized : WindowState.Normal;
        }

        /// <summary>
        /// Opens the log file of this run with the given viewer program (for example a tail viewer
        /// such as SnakeTail.exe); without a log file of this run it does what ViewLogfile() does.
        /// </summary>
        public static void ViewLogfile(string viewerProgram)
        {
            System.Diagnostics.Trace.Flush();
            string path = ((System.Diagnostics.Trace.Listeners["WELRORA"] as System.Diagnostics.TextWriterTraceListener)?.Writer as StreamWriter)?.BaseStream is FileStream file
                ? file.Name
                : null;
            if (path == null)
            {
                ViewLogfile();
                return;
            }
            System.Diagnostics.Process.Start(viewerProgram, "\"" + path + "\"");
        }

        /// <summary>
        /// Closes the current log file and starts a new one.
        /// </summary>
        public static void StartNewLogfile() => SetupLogging();

        /// <summary>
        /// Claims control of the named device for this process and returns the claim, held until it is
        /// closed; throws ApplicationAlreadyRunningException when another claim on it is still held.
        /// </summary>
        public static Mutex TestAndSetControlToCondor(string name)
        {
            var mutex = new Mutex(true, "WELRORA.Control." + name, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                throw new ApplicationAlreadyRunningException("Another application already controls " + name);
            }
            return mutex;
        }
    }
}
