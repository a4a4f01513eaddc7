namespace WELRORA.SPCTokenExportFormatter
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>Helper of token choice.</summary>
    public static class DataExportHelper
    {
        /// <summary>Gets the wafer identifier.</summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>The wafer identifier.</returns>
        public static string GetFieldWaferId(IDictionary<string, object> dictionary)
        {
            return DataExportHelper.GetValue<string>(dictionary, "Field_WaferId");
        }

        /// <summary>Gets the lot identifier.</summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>The lot identifier.</returns>
        public static string GetFieldLotId(IDictionary<string, object> dictionary)
        {
            return DataExportHelper.GetValue<string>(dictionary, "Field_LotId");
        }

        /// <summary>Gets the tester serial number.</summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>The tester serial number.</returns>
        public static string GetTesterSerialNumber(IDictionary<string, object> dictionary)
        {
            return DataExportHelper.GetValue<string>(dictionary, "Meas_TesterSerialNr");
        }

        /// <summary>Gets the Measurement Resultcode Nr.</summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>The result code nr.</returns>
        public static byte GetMeasResultCodeNr(IDictionary<string, object> dictionary)
        {
            return DataExportHelper.GetValue<byte>(dictionary, "Meas_ResultcodeNr");
        }

        /// <summary>Gets the Measurement Resultcode Group Nr.</summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>The result code nr.</returns>
        public static int GetMeasResultcodeGroupNr(IDictionary<string, object> dictionary)
        {
            return DataExportHelper.GetValue<int>(dictionary, "Meas_ResultcodeGroupNr");
        }

        /// <summary>Gets the value.</summary>
        /// <typeparam name="T">Generic type parameter.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">       The key.</param>
        /// <returns>The value.</returns>
        private static T GetValue<T>(IDictionary<string, object> dictionary, string key)
        {
            object tobj;

            // A missing key and a null value are treated alike and give default(T), for example
            // null for a string and 0 for a byte or int.
            if (!dictionary.TryGetValue(key, out tobj) || (tobj == null))
            {
                return default(T);
            }

            // A direct cast unboxes, so the stored object must be exactly T; a boxed int stored
            // under a byte key throws InvalidCastException.
            return (T)tobj;
        }

        /// <summary>Performs a copy pictures action.</summary>
        /// <param name="path">       Full pathname of the file.</param>
        /// <param name="pattern">    Specifies the pattern.</param>
        public static void PerformCopyPictures(string path, string pattern)
        {
            // The pattern must hold both a directory and a file mask, for example a folder plus
            // "*.png"; with either part empty nothing is copied.
            if (string.IsNullOrEmpty(pattern))
            {
                return;
            }

            string tpattern = Path.GetDirectoryName(pattern);
            if (string.IsNullOrEmpty(tpattern))
            {
                return;
            }

            string tfile = Path.GetFileName(pattern);
            if (string.IsNullOrEmpty(tfile))
            {
                return;
            }

            // Directory.GetFiles throws if the directory does not exist, so a pattern pointing at
            // a missing folder fails here.
            string[] tfilearray = Directory.GetFiles(tpattern, tfile);
            if ((tfilearray == null) || (tfilearray.Length == 0))
            {
                return;
            }

            foreach (string image in tfilearray)
            {
                // Existing files of the same name in the target are overwritten.
                File.Copy(image, Path.Combine(path, Path.GetFileName(image)), true);
            }
        }
    }
}
