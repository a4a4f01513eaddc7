using System;
using System.IO;
using System.Text;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// True when one of the first nrOfLines lines of the file holds the text, ignoring case
        /// ("Device:" holds "DEVICE"). Used to tell file formats apart by their first lines.
        /// </summary>
        public static bool FileContains(string path, Encoding encoding, int nrOfLines, string text)
        {
            using (var reader = new StreamReader(path, encoding))
            {
                string line;
                for (int i = 0; i < nrOfLines && (line = reader.ReadLine()) != null; i++)
                {
                    if (line.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
            }
            return false;
        }
    }
}
