/*
 * Describes one result code and manages its image files, which are named RCOD_ plus the group
 * number and the code number, each padded to six digits. Instances carry an index, description,
 * disposition flag and percentage switch, and equality and hashing use the index alone. The static
 * image helpers share ImageDirectory, which must be set before they touch the file system.
 * GetPathPicture builds single names, while the delete, exchange and copy helpers repeat the same
 * format with wildcards. Stock pictures are embedded .wmf resources reached through a base path
 * cached on first use.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.ResultCodesCore
{
    /// <summary>
    /// this namespace contains the data structures needed for the result codes
    /// Description: The contains the information we need for the result codes
    /// for each group of result codes
    /// </summary>
    [Serializable, ComVisible(false)]
    public class ResultCode : IEquatable<ResultCode>
    {
        #region Properties

        /// <summary>
        /// Sole key for equality and hashing; it numbers the code within its group and becomes the
        /// second six-digit part of the image name.
        /// </summary>
        public int IndexResultCode { get; set; }

        /// <summary>
        /// Not written to XML and ignored by Equals and GetHashCode, so a deserialized code has it
        /// at 0.
        /// </summary>
        [XmlIgnore]
        public int IndexResultCodeGroup;

        public string Description { get; set; }

        public ENResultCodeActions FailCode { get; set; }

        public bool UsePercentage { get; set; }

        /// <summary>
        /// Static, so one folder is shared by every instance and every image helper; the helpers
        /// combine paths with it directly, so it must be set before they run.
        /// </summary>
        public static string ImageDirectory { get; set; }

        [XmlIgnore]
        public string Picture
        {
            get
            {
                // Yields the folder itself rather than a file in it, and only when the folder
                // exists; otherwise null.
                if (!string.IsNullOrEmpty(ImageDirectory) && Directory.Exists(ImageDirectory))
                {
                    return ImageDirectory;
                }
                return null;
            }
        }

        #endregion Properties

        #region Methods

        private static string _resourceDir;

        /// <summary>
        /// Computed on first access and cached in _resourceDir; a null result would be recomputed
        /// on each access.
        /// </summary>
        private static string resourceDir
        {
            get
            {
                if (_resourceDir == null)
                {
                    _resourceDir = Utils.TypeToResourceDirectoryInPackNotation(typeof(ResultCode));
                }
                return _resourceDir;
            }
        }

        /// <summary>
        /// Get an likely picture path, no guarantee there is an file actually!
        /// </summary>
        public static string GetPathPicture(int resultCodeGroup, int resultCode, string extension)
        {
            // Zero-pads both numbers to six digits and then sets the extension, with no folder:
            // (3, 12, ".png") gives RCOD_000003_000012.png. Numbers above 999999 produce longer
            // digit runs.
            return Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_{1:D6}", resultCodeGroup, resultCode), extension);
        }

        /// <summary>
        /// Get the path to the location in the assembly of the resource
        /// (e.g. Resources/ImagesResultCodes/RCOD_000001_000001.wmf)
        /// </summary>
        private static Uri GetUriToLocationInDll(int resultCodeGroup, int resultCode)
        {
            return new Uri(resourceDir + "Resources/ImagesResultCodes/" + GetPathPicture(resultCodeGroup, resultCode, ".wmf"), UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Extracts the embedded wmf image of the result code into the directory.
        /// </summary>
        public static void ExtractWmfImageFromResource(int resultCodeGroup, int resultCode, string directory)
        {
            // Only IOException is absorbed; any other failure from the extraction reaches the
            // caller.
            try
            {
                Utils.ExtractResource(GetUriToLocationInDll(resultCodeGroup, resultCode), directory);
            }
            catch (IOException e)
            {
                Utils.HandleExpectedException(e);
            }
        }

        public static System.Drawing.Image GetWmfImageFromResource(int resultCodeGroup, int resultCode)
        {
            // The resource stream is handed straight to Image.FromStream and not disposed; an
            // image read from a stream keeps using that stream for its lifetime.
            return System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(GetUriToLocationInDll(resultCodeGroup, resultCode)).Stream);
        }

        /// <summary>
        /// Returns any of options from ImageDirectory:
        ///
        /// RCOD_{0:D6}_{1:D6}.png ; RCOD_{0:D6}_{1:D6}.jpg ; RCOD_{0:D6}_{1:D6}.bmp ; RCOD_{0:D6}_{1:D6}.wmf
        /// </summary>
        public static BitmapImage GetResultcodeImage(int resultCodeGroup, int resultCode)
        {
            // Enum.GetNames lists members in order of their values. When one code has files in
            // several formats, the format with the lowest value wins, and null is returned if none
            // exists.
            foreach (var ext in Enum.GetNames(typeof(ENImageFormats)))
            {
                var pict = Path.Combine(ImageDirectory, GetPathPicture(resultCodeGroup, resultCode, '.' + ext));
                if (File.Exists(pict) == true)
                {
                    return UtilsImageConversion.GetImageFromPath(pict, UtilsImageConversion.GetImageFormat(ext));
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the image from the folder with extension RCOD_XXXXXX_XXXXXX.xxx or xxx*
        /// </summary>
        public static void DeleteResultcodeImage(int groupnr, int codenr)
        {
            // The wildcard after the dot matches any extension, including temp names such as
            // RCOD_000001_000004.png.tmp.
            foreach (var file in Directory.GetFiles(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_{1:D6}.*", groupnr, codenr)))
            {
                try
                {
                    // A ReadOnly attribute makes File.Delete throw UnauthorizedAccessException,
                    // which the IOException handler would not catch, so attributes are reset to
                    // Normal first.
                    if ((File.GetAttributes(file) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    File.Delete(file);
                }
                catch (IOException e)
                {
                    // A failure on one file is reported and the loop continues with the remaining
                    // files.
                    Utils.HandleExpectedException(e);
                }
            }
        }

        /// <summary>
        /// Removes the image from the folder with extension RCOD_XXXXXX_*.*
        /// </summary>
        public static void DeleteResultcodeGroupImages(int groupnr)
        {
            // Matches every code of the group, e.g. groupnr 4 gives RCOD_000004_*.*.
            foreach (var file in Directory.GetFiles(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_*.*", groupnr)))
            {
                try
                {
                    if ((File.GetAttributes(file) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    File.Delete(file);
                }
                catch (IOException e)
                {
                    Utils.HandleExpectedException(e);
                }
            }
        }

        /// <summary>
        /// Exchange the two resultcode images
        /// This is done with tempory files
        /// RCOD_{0:D6}_{1:D6}.*  ex1
        /// RCOD_{0:D6}_{1:D6}.*  ex2
        /// </summary>
        /// <param name="ex1groupnr">ResultcodeGroupnumber of result code in first position</param>
        /// <param name="ex1codenr">ResultcodeNumber of result code in first position</param>
        /// <param name="ex2groupnr">ResultcodeGroupnumber of result code in second position</param>
        /// <param name="ex2codenr">ResultcodeNumber of result code in second position</param>
        public static void ExchangeResultcodeImages(int ex1groupnr, int ex1codenr, int ex2groupnr, int ex2codenr)
        {
            // Clears every .tmp file in the folder, not only result-code ones, so leftovers cannot
            // be taken for this exchange's temporaries; here any exception is caught, not just
            // IOException.
            foreach (var file in Directory.GetFiles(ImageDirectory, "*.tmp"))
            {
                try
                {
                    if ((File.GetAttributes(file) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
            // Both lists are taken before anything is renamed, so the second pass never sees files
            // the first pass has just produced.
            var files_ex1 = Directory.GetFiles(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_{1:D6}.*", ex1groupnr, ex1codenr));
            var files_ex2 = Directory.GetFiles(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_{1:D6}.*", ex2groupnr, ex2codenr));

            foreach (var file in files_ex1)
            {
                try
                {
                    if ((File.GetAttributes(file) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    // With ex1 (1,2) and ex2 (1,5), RCOD_000001_000002.png becomes
                    // RCOD_000001_000005.png.tmp. The .tmp suffix keeps it from colliding with
                    // ex2's own .png, which has not moved yet.
                    var newfile = Path.Combine(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_{1:D6}" + Path.GetExtension(file), ex2groupnr, ex2codenr) + ".tmp");
                    if (File.Exists(newfile) == true)
                    {
                        File.Delete(newfile);
                    }
                    if (File.Exists(file) == true)
                    {
                        File.Move(file, newfile);
                    }
                }
                catch (IOException e)
                {
                    Utils.HandleExpectedException(e);
                }
            }

            foreach (var file in files_ex2)
            {
                try
                {
                    if ((File.GetAttributes(file) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    // Mirror of the first pass: ex2's files take ex1's numbers plus .tmp.
                    var newfile = Path.Combine(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_{1:D6}" + Path.GetExtension(file), ex1groupnr, ex1codenr) + ".tmp");
                    if (File.Exists(newfile) == true)
                    {
                        File.Delete(newfile);
                    }
                    if (File.Exists(file) == true)
                    {
                        File.Move(file, newfile);
                    }
                }
                catch (IOException e)
                {
                    Utils.HandleExpectedException(e);
                }
            }
            // Temp names now carry the target numbers, so these patterns find exactly the files to
            // restore. If ex1 and ex2 are the same code, the first pass renames to its own .tmp
            // names. The second pass then finds the files gone, and the resulting
            // FileNotFoundException is absorbed. The restore passes put the files back unchanged.
            var ex1TmpFiles = Directory.GetFiles(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_{1:D6}.*", ex1groupnr, ex1codenr) + ".tmp");
            var ex2TmpFiles = Directory.GetFiles(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_{1:D6}.*", ex2groupnr, ex2codenr) + ".tmp");
            foreach (var file in ex1TmpFiles)
            {
                try
                {
                    if ((File.GetAttributes(file) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    // Cutting the last four characters removes .tmp and leaves the final name.
                    var newfile = file.Substring(0, file.Length - 4);
                    // File.Move does not overwrite, so a file still at the final name, such as one
                    // whose earlier move failed, is deleted first.
                    if (File.Exists(newfile) == true)
                    {
                        File.Delete(newfile);
                    }
                    if (File.Exists(file) == true)
                    {
                        File.Move(file, newfile);
                    }
                }
                catch (IOException e)
                {
                    Utils.HandleExpectedException(e);
                }
            }

            foreach (var file in ex2TmpFiles)
            {
                try
                {
                    if ((File.GetAttributes(file) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    var newfile = file.Substring(0, file.Length - 4);
                    if (File.Exists(newfile) == true)
                    {
                        File.Delete(newfile);
                    }
                    if (File.Exists(file) == true)
                    {
                        File.Move(file, newfile);
                    }
                }
                catch (IOException e)
                {
                    Utils.HandleExpectedException(e);
                }
            }
        }

        /// <summary>
        /// Copies the image at image_path into the result code image of groupnr, codenr.
        /// </summary>
        public static void CopyImageToResultcodeImage(string image_path, int groupnr, int codenr)
        {
            try
            {
                // Every existing image of this code is removed first, whatever its extension.
                // Otherwise an older file in a lower-valued format would still be chosen by
                // GetResultcodeImage.
                DeleteResultcodeImage(groupnr, codenr);
                // The source's extension is kept, so a .jpg source for group 2, code 3 becomes
                // RCOD_000002_000003.jpg.
                var new_path = Path.Combine(ImageDirectory, GetPathPicture(groupnr, codenr, Path.GetExtension(image_path)));
                // File.Copy does not overwrite; the delete above is what lets a replacement
                // succeed.
                File.Copy(image_path, new_path);
                // Normal attributes stop a read-only source from passing that flag on to the
                // stored image.
                File.SetAttributes(new_path, FileAttributes.Normal);
            }
            catch (IOException e)
            {
                Utils.HandleExpectedException(e);
            }
        }

        /// <summary>
        /// Make a copy of the images in the ResultCodeGroup
        /// </summary>
        public static void CopyResultcodeImagesFromTo(int curr_groupnr, int copy_groupnr)
        {
            foreach (var file in Directory.GetFiles(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}_*.*", curr_groupnr)))
            {
                try
                {
                    // The last 11 characters carry the code number and extension. Copying
                    // RCOD_000004_000012.png from group 4 to group 9 keeps _000012.png and yields
                    // RCOD_000009_000012.png. File.Copy does not overwrite, so an image already in
                    // the target group stays and the IOException is handled.
                    File.Copy(file, Path.Combine(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}", copy_groupnr) + file.Substring(file.Length - 11, 11)));
                    File.SetAttributes(Path.Combine(ImageDirectory, string.Format(CultureInfo.InvariantCulture, "RCOD_{0:D6}", copy_groupnr) + file.Substring(file.Length - 11, 11)), FileAttributes.Normal);
                }
                catch (IOException e)
                {
                    Utils.HandleExpectedException(e);
                }
            }
        }

        /// <summary>
        /// Two nulls are equal, and a null on the left equals only a null on the right; otherwise
        /// Equals decides, which means by index.
        /// </summary>
        public static bool operator ==(ResultCode resultCode1, ResultCode resultCode2)
        {
            if (ReferenceEquals(resultCode1, null))
            {
                return ReferenceEquals(resultCode2, null);
            }
            return resultCode1.Equals(resultCode2);
        }

        public static bool operator !=(ResultCode resultCode1, ResultCode resultCode2)
        {
            return !(resultCode1 == resultCode2);
        }

        #endregion Methods

        #region Equals

        /// <summary>
        /// Only IndexResultCode counts: index 4 in group 1 and index 4 in group 2 are equal even
        /// with different descriptions or flags.
        /// </summary>
        public bool Equals(ResultCode other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (IndexResultCode != other.IndexResultCode)
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is ResultCode))
            {
                return false;
            }

            return Equals((ResultCode)other);
        }

        /// <summary>
        /// Hashing the same single field keeps the hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return IndexResultCode.GetHashCode();
        }

        #endregion Equals

        #region Debug

        /// <summary>
        /// Semicolon-separated with a trailing separator, e.g. 4;Ball Bond Failure;Failed;False;
        /// and it appears in ResultCodeGroup's trace output.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append(IndexResultCode.ToString());
            result.Append(';');
            result.Append(Description);
            result.Append(';');
            result.Append(FailCode);
            result.Append(';');
            result.Append(UsePercentage);
            result.Append(';');
            return result.ToString();
        }

        #endregion Debug
    }
}
