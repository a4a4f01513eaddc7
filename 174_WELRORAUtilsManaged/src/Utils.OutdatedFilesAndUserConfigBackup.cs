using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>Set at start-up by the main program: the trace logs program launches and file compares.</summary>
        public static bool trace_Launch;
        public static bool trace_Windiff;

        private const string patternUserConfigBackups = "user_*.config";

        /// <summary>The most recently written file of the directory matching the pattern; null when there is none.</summary>
        public static FileInfo GetMostRecent(string directory, string searchPattern)
        {
            if (!Directory.Exists(directory))
            {
                return null;
            }
            return new DirectoryInfo(directory).GetFiles(searchPattern).OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
        }

        /// <summary>Deletes the files matching the pattern that were last written before <paramref name="limit"/>.</summary>
        public static void DeleteOutDatedFiles(string directory, string searchPattern, DateTime limit)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }
            foreach (FileInfo file in new DirectoryInfo(directory).GetFiles(searchPattern).Where(f => f.LastWriteTime < limit))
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

        /// <summary>Deletes the subdirectories (with their content) last written before <paramref name="limit"/>.</summary>
        public static void DeleteOutDatedDirectories(string directory, DateTime limit)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }
            foreach (DirectoryInfo dir in new DirectoryInfo(directory).GetDirectories().Where(d => d.LastWriteTime < limit))
            {
                try
                {
                    dir.Delete(true);
                }
                catch (Exception ex)
                {
                    HandleException(ex, false);
                }
            }
        }

        /// <summary>Deletes the log files (<see cref="LogDirectory"/>) last written before <paramref name="limit"/>.</summary>
        public static void DeleteOutDatedLogFiles(DateTime limit)
        {
            DeleteOutDatedFiles(LogDirectory, "*.log", limit);
        }

        /// <summary>Copies the file into the directory under its own name, replacing an older copy.</summary>
        public static void CopyToDirectory(string file, string directory)
        {
            File.Copy(file, Path.Combine(directory, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Copies the user's settings file (user.config) to "user_&lt;time&gt;.config" in the backup
        /// directory; nothing when the user has no settings file yet.
        /// </summary>
        public static void SaveBackupCopyAppConfig(string backupDirectory)
        {
            string userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            if (File.Exists(userConfig))
            {
                CreateDirectories(backupDirectory);
                File.Copy(userConfig, Path.Combine(backupDirectory, "user_" + FormatDateTimeForFileName(DateTime.Now) + ".config"), true);
            }
        }

        /// <summary>
        /// Replaces the corrupt settings file that <paramref name="x"/> names by the latest backup
        /// (<see cref="SaveBackupCopyAppConfig"/>), or deletes it when there is no backup, so the
        /// settings load again (with defaults).
        /// </summary>
        public static void RecoverFrom(ConfigurationErrorsException x, string backupDirectory)
        {
            string corrupt = x.Filename ?? (x.InnerException as ConfigurationErrorsException)?.Filename;
            if (string.IsNullOrEmpty(corrupt))
            {
                return;
            }
            FileInfo backup = GetMostRecent(backupDirectory, patternUserConfigBackups);
            if (backup != null)
            {
                File.Copy(backup.FullName, corrupt, true);
            }
            else if (File.Exists(corrupt))
            {
                File.Delete(corrupt);
            }
        }

        /// <summary>
        /// Whether the control's tab is the selected one: true when it lies in no tab item, else the
        /// nearest enclosing tab item's IsSelected.
        /// </summary>
        public static bool IsParentTabItemSelected(DependencyObject parent)
        {
            for (var element = parent; element != null; element = LogicalTreeHelper.GetParent(element))
            {
                if (element is TabItem tabItem)
                {
                    return tabItem.IsSelected;
                }
            }
            return true;
        }

        /// <summary>One line on a list of parts: the format gets the name, the count and the type names (<see cref="Types2a(IEnumerable)"/>).</summary>
        public static string Types2a(string format, string name, System.Collections.IEnumerable items)
        {
            int count = items == null ? 0 : items.Cast<object>().Count();
            return string.Format(format, name, count, Types2a(items));
        }

        /// <summary>Equality of two values where null equals only null.</summary>
        public static bool Equals<T>(T a, T b)
        {
            return a == null ? b == null : a.Equals(b);
        }
    }
}
