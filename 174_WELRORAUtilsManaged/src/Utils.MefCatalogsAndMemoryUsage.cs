using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>The items of a list as text, joined by <paramref name="separator"/>.</summary>
        public static string ToString(string separator, IEnumerable items)
        {
            return items == null ? string.Empty : string.Join(separator, items.Cast<object>());
        }

        /// <summary>
        /// The type names of the items, comma separated (for logging what MEF found).
        /// </summary>
        public static string Types2a(IEnumerable items)
        {
            return items == null ? string.Empty : string.Join(", ", items.Cast<object>().Select(item => item?.GetType().Name));
        }

        /// <summary>
        /// Adds a catalog per path: an assembly file gives an AssemblyCatalog, a directory a
        /// DirectoryCatalog over its WELRORA.*.dll and WELRORA.*.exe.
        /// </summary>
        public static void AddAssemblies(this ICollection<ComposablePartCatalog> catalogs, IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                {
                    AddDirectories(catalogs, new[] { path }, new[] { "WELRORA.*.dll", "WELRORA.*.exe" });
                }
                else
                {
                    catalogs.Add(new AssemblyCatalog(Path.GetFullPath(path)));
                }
            }
        }

        /// <summary>
        /// Adds a DirectoryCatalog per directory and search pattern. Directories that do not exist
        /// are traced and left out.
        /// </summary>
        public static void AddDirectories(this ICollection<ComposablePartCatalog> catalogs, IEnumerable<string> directories, IEnumerable<string> searchPatterns)
        {
            foreach (string directory in directories)
            {
                if (!Directory.Exists(directory))
                {
                    Trace.WriteLine(Timestamp + " MEF: directory '" + directory + "' does not exist");
                    continue;
                }
                foreach (string searchPattern in searchPatterns)
                {
                    catalogs.Add(new DirectoryCatalog(directory, searchPattern));
                }
            }
        }

        /// <summary>
        /// Puts a window back where <see cref="SerializeWindowPlacement"/> found it. Null or
        /// unreadable data leaves the window as it is.
        /// </summary>
        public static void RestoreWindowPlacement(Window window, byte[] placement)
        {
            if (window == null || placement == null)
                return;
            string[] parts = Encoding.UTF8.GetString(placement).Split(';');
            if (parts.Length < 3)
                return;
            try
            {
                Rect bounds = Rect.Parse(parts[0]);
                if (!bounds.IsEmpty)
                {
                    window.Left = bounds.Left;
                    window.Top = bounds.Top;
                    window.Width = bounds.Width;
                    window.Height = bounds.Height;
                }
                window.WindowState = (WindowState)Enum.Parse(typeof(WindowState), parts[1]);
                window.Topmost = bool.Parse(parts[2]);
            }
            catch (FormatException ex)
            {
                Trace.WriteLine(Timestamp + " RestoreWindowPlacement: " + ex.Message);
            }
        }

        /// <summary>
        /// The process's memory figures in MByte: working set, managed heap, virtual size,
        /// private bytes and peak private bytes (peak page-file usage).
        /// </summary>
        public static void UpdateMemoryUsageProperties(out double workingSetInMByte, out double totalMemoryInMByte, out double memUsageInMByte,
            out double privateBytesInMByte, out double privateBytesPeakInMByte)
        {
            const double MByte = 1024.0 * 1024.0;
            using (Process process = Process.GetCurrentProcess())
            {
                workingSetInMByte = process.WorkingSet64 / MByte;
                totalMemoryInMByte = GC.GetTotalMemory(false) / MByte;
                memUsageInMByte = process.VirtualMemorySize64 / MByte;
                privateBytesInMByte = process.PrivateMemorySize64 / MByte;
                privateBytesPeakInMByte = process.PeakPagedMemorySize64 / MByte;
            }
        }
    }
}
