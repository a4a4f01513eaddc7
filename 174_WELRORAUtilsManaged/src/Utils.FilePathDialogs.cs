using System;
using System.Text;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Lets the user pick a file (filter as "Text|*.ext", default extension "*.ext"). Null when
        /// cancelled. With checkFileExists only existing files can be picked.
        /// </summary>
        public static string GetFilePathDialog(string filter, string defaultExt, bool checkFileExists = true)
        {
            return GetFilePathDialog(null, filter, defaultExt, checkFileExists);
        }

        /// <summary>As <see cref="GetFilePathDialog(string,string,bool)"/>, starting in initialDirectory.</summary>
        public static string GetFilePathDialog(string initialDirectory, string filter, string defaultExt, bool checkFileExists)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = filter,
                DefaultExt = defaultExt,
                CheckFileExists = checkFileExists
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>Lets the user choose where to save fileName, starting in initialDirectory. Null when cancelled.</summary>
        public static string GetSaveFilePathDialogWithInitialDirectory(string fileName, string initialDirectory, string filter, string defaultExt)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = fileName,
                InitialDirectory = initialDirectory,
                Filter = filter,
                DefaultExt = defaultExt
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>The UTF-8 bytes of the text; the inverse of <see cref="ByteArrayToString"/>.</summary>
        public static byte[] StringToByteArray(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>Frees unused memory now (a full collection, finalizers, and a second collection).</summary>
        public static void CollectGarbage()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
