namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Lets the user pick an existing file, starting in initialDirectory (filter as "Text|*.ext",
        /// default extension "*.ext"). Null when cancelled.
        /// </summary>
        public static string GetFileDialog(string initialDirectory, string filter, string defaultExt)
        {
            return GetFilePathDialog(initialDirectory, filter, defaultExt, true);
        }
    }
}
