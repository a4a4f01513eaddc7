using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace WELRORA.UtilsManaged
{
    // Members the main program (117) calls: its MEF catalog, its configuration report and its backup.
    public static partial class Utils
    {
        /// <summary>One catalog over the files matching each search pattern in each directory (see <see cref="AddDirectories"/>).</summary>
        public static AggregateCatalog GetAggregateCatalog(IEnumerable<string> directories, IEnumerable<string> searchPatterns)
        {
            var catalog = new AggregateCatalog();
            catalog.Catalogs.AddDirectories(directories, searchPatterns);
            return catalog;
        }

        /// <summary>The file every listed error is appended to, in <see cref="LogDirectory"/>.</summary>
        public static string PathAllErrors
        {
            get
            {
                Directory.CreateDirectory(LogDirectory);
                return Path.Combine(LogDirectory, "AllErrors.txt");
            }
        }

        /// <summary>The PC's serial number (its BIOS serial number); empty when it can't be read.</summary>
        public static string GetSerialNumber()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                    foreach (ManagementBaseObject bios in searcher.Get())
                        return Convert.ToString(bios["SerialNumber"])?.Trim() ?? string.Empty;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Timestamp + " Cannot read the PC's serial number: " + ex.Message);
            }
            return string.Empty;
        }

        /// <summary>The Windows version, with its service pack when there is one, and 64/32 bit.</summary>
        public static string GetSoftwareVersionEx()
        {
            var os = Environment.OSVersion;
            return os.VersionString + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit");
        }

        /// <summary>Copies the files of <paramref name="sourceDirName"/> to <paramref name="destDirName"/> (made when missing), replacing older copies; with <paramref name="copySubDirs"/> its subdirectories too.</summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            Directory.CreateDirectory(destDirName);
            foreach (FileInfo file in dir.GetFiles())
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            if (copySubDirs)
                foreach (DirectoryInfo subdir in dir.GetDirectories())
                    DirectoryCopy(subdir.FullName, Path.Combine(destDirName, subdir.Name), true);
        }

        /// <summary>Copies the log file of this run (see <see cref="SetupLogging"/>) into the directory; nothing when there is none.</summary>
        public static void CopyCurrentLogFile(string destinationDirectory)
        {
            Trace.Flush();
            string path = ((Trace.Listeners["WELRORA"] as TextWriterTraceListener)?.Writer as StreamWriter)?.BaseStream is FileStream file ? file.Name : null;
            if (path == null)
                return;
            // The log file is still open for writing, so it is read with write sharing allowed.
            using (var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var destination = File.Create(Path.Combine(destinationDirectory, Path.GetFileName(path))))
                source.CopyTo(destination);
        }
    }
}
