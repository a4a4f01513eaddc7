using System.ComponentModel;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Reports progress given as event arguments (percentage and, as user state, the text).
        /// </summary>
        public static void ReportProgress(ProgressChangedEventArgs progress)
        {
            ReportProgress(progress.ProgressPercentage, progress.UserState as string);
        }
    }
}
