using System;
using System.IO;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The 64-bit System32 folder also from a 32-bit process, where Windows redirects
        /// "System32" to SysWOW64; there the "Sysnative" alias reaches the real folder.
        /// </summary>
        public static string GetRealPathToSystem32()
        {
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                return Path.Combine(windows, "Sysnative");
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.System);
        }
    }
}
