using System;
using System.IO;
using System.Linq;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Opens the folder that holds the log files (<see cref="LogDirectory"/>).
        /// </summary>
        public static void ViewAllLogfiles()
        {
            if (!Directory.Exists(LogDirectory))
            {
                ReportProgress("There is no log file yet");
                return;
            }
            LaunchByExtension(LogDirectory);
        }

        /// <summary>
        /// Deletes the files in the directory that match the search pattern and were last written
        /// more than maxAgeInDays days ago. A missing directory is left alone; a file that can't be
        /// deleted is reported and the others are still deleted.
        /// </summary>
        public static void DeleteOutDatedFiles(string directory, string searchPattern, int maxAgeInDays)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }
            DateTime oldestKept = DateTime.Now.AddDays(-maxAgeInDays);
            foreach (FileInfo file in new DirectoryInfo(directory).GetFiles(searchPattern).Where(f => f.LastWriteTime < oldestKept))
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Copies each file of the directory (backups excluded) to a backup beside it named
        /// "name.&lt;last write time&gt;&lt;backupExtension&gt;", e.g. "a.txt.20240131_174501.bk", before new
        /// data is added to it. A version already backed up (same name) is not copied again.
        /// </summary>
        public static void MakeBackupOfExistingFiles(string directory, string backupExtension)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }
            foreach (FileInfo file in new DirectoryInfo(directory).GetFiles()
                         .Where(f => !f.Name.EndsWith(backupExtension, StringComparison.OrdinalIgnoreCase)))
            {
                string backup = file.FullName + "." + FormatDateTimeForFileName(file.LastWriteTime) + backupExtension;
                if (!File.Exists(backup))
                {
                    file.CopyTo(backup);
                }
            }
        }
    }
}
