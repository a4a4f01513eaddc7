using System.Diagnostics;
using System.IO;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Starts one of the company's programs. A bare name (e.g. "solbenix.exe") is taken from the
        /// directory of this library when the program is there, as the programs are installed side by
        /// side; otherwise it is started as given (search path).
        /// </summary>
        public static void LaunchApplication(string application, bool waitForExit)
        {
            string besideThisLibrary = Path.Combine(Path.GetDirectoryName(typeof(Utils).Assembly.Location) ?? string.Empty, application);
            Launch(!Path.IsPathRooted(application) && File.Exists(besideThisLibrary) ? besideThisLibrary : application, null, waitForExit);
        }

        /// <summary>
        /// Starts a program with arguments (null for none). With waitForExit the call returns when the
        /// program has ended, e.g. before a temporary file it shows is deleted. useShellExecute starts it
        /// through the shell (as a double click does); hidden starts it without a window.
        /// </summary>
        public static void Launch(string application, string arguments, bool waitForExit, bool useShellExecute = true, bool hidden = false)
        {
            Trace.WriteLine(Timestamp + string.Format(" Launch('{0}', '{1}', waitForExit = {2})", application, arguments, waitForExit));
            var startInfo = new ProcessStartInfo(application)
            {
                Arguments = arguments ?? string.Empty,
                UseShellExecute = useShellExecute,
                CreateNoWindow = hidden,
                WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
            };
            using (var process = Process.Start(startInfo))
            {
                if (waitForExit)
                    process?.WaitForExit();
            }
        }

        /// <summary>
        /// Opens a file with the program the system associates with its extension (e.g. a .csv with the
        /// spreadsheet program).
        /// </summary>
        public static void LaunchByExtension(string path, bool waitForExit = false)
        {
            Launch(path, null, waitForExit);
        }
    }
}
