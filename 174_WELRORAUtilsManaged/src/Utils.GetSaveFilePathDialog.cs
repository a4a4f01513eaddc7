namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>Lets the user choose where to save fileName. Null when cancelled.</summary>
        public static string GetSaveFilePathDialog(string fileName, string filter, string defaultExt)
        {
            return GetSaveFilePathDialogWithInitialDirectory(fileName, null, filter, defaultExt);
        }
    }
}
