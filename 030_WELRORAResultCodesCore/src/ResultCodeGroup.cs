/*
 * Represents one numbered group of result codes and extracts the embedded stock .wmf picture of
 * each code into a folder. The public SaveStockImages creates the folder, then passes each group
 * to a private overload. That overload walks the group's codes and calls
 * ResultCode.ExtractWmfImageFromResource with the group number and code index. Groups compare and
 * hash by IndexResultCodeGroup alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using WELRORA.UtilsManaged;

namespace WELRORA.ResultCodesCore
{
    /// <summary>
    /// this namespace contains the data structures needed for the result codes
    /// Description: The contains the information we need for the result codes
    /// for each group of result codes
    /// </summary>
    [Serializable, ComVisible(false)]
    public partial class ResultCodeGroup : IEquatable<ResultCodeGroup>
    {
        #region Properties

        public int IndexResultCodeGroup { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Each entry's IndexResultCode is the second number in its image name, and this group's
        /// index is the first.
        /// </summary>
        public List<ResultCode> ResultCodes { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Extracts the stock wmf images of all groups into the directory.
        /// Overwrite existing
        /// </summary>
        public static void SaveStockImages(IEnumerable<ResultCodeGroup> resultCodeGroups, string directory)
        {
            // Created up front so every extraction has a folder to write into.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            foreach (ResultCodeGroup g in resultCodeGroups)
            {
                // ToString gives trace lines such as SaveStockImages(1;Wire Pull (Ball-Wedge);).
                Trace.WriteLine(string.Format("SaveStockImages({0})", g));
                SaveStockImages(g, directory);
            }
        }

        /// <summary>
        /// Extracts the stock wmf images of one group into the directory.
        /// Overwrite existing.
        /// </summary>
        private static void SaveStockImages(ResultCodeGroup resultCodeGroup, string directory)
        {
            // Groups that are null or have no code list are skipped without error.
            if (resultCodeGroup != null && resultCodeGroup.ResultCodes != null)
            {
                foreach (var rs in resultCodeGroup.ResultCodes)
                {
                    // Each code is extracted separately, so an IOException on one code leaves the
                    // rest to be tried.
                    try
                    {
                        Trace.WriteLine(string.Format("ExtractWmfImageFromResource({0})", rs));
                        ResultCode.ExtractWmfImageFromResource(resultCodeGroup.IndexResultCodeGroup, rs.IndexResultCode, directory);
                    }
                    catch (IOException e)
                    {
                        Utils.HandleExpectedException(e);
                    }
                }
            }
        }

        #endregion Methods

        #region Equals

        public override bool Equals(object other)
        {
            if (!(other is ResultCodeGroup))
            {
                return false;
            }

            return Equals((ResultCodeGroup)other);
        }

        public override int GetHashCode()
        {
            return IndexResultCodeGroup.GetHashCode();
        }

        #endregion Equals

        #region Debug

        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append(IndexResultCodeGroup.ToString());
            result.Append(';');
            result.Append(Description);
            result.Append(';');
            return result.ToString();
        }

        #endregion Debug

        #region IEquatable<ResultCodeGroup> Members

        /// <summary>
        /// Compares the group index only and reads other directly, so the argument must not be
        /// null; the object overload filters out null before calling this.
        /// </summary>
        public bool Equals(ResultCodeGroup other)
        {
            if (IndexResultCodeGroup == other.IndexResultCodeGroup)
            {
                return true;
            }

            return false;
        }

        #endregion IEquatable<ResultCodeGroup> Members
    }
}
