/*
 * Manages field item image files in the directory held by the static FieldItemImagesPath, which
 * has to be set before the other members are used. Each file name comes from the field and item
 * numbers, zero-padded to six digits, so files can be found by pattern. Lookup tries each
 * ENImageFormats name as an extension, deletion removes every extension for one item or every item
 * of a field, and copying first deletes the item's old images. Failures are mostly handed to Utils
 * handlers rather than thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using System.Globalization;

namespace WELRORA.CondorSigma
{
    public class FieldItem
    {
        public static string FieldItemImagesPath { get; set; }

        public static string GetFieldImagePathPicture(int fieldnr, int itemnr, string extension)
        {
            // Example: field 12, item 3 and ".png" give "FITM_000012_000003.png". InvariantCulture
            // keeps the digits culture-neutral, and ChangeExtension appends the extension because
            // the name has none.
            return System.IO.Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture, "FITM_{0:D6}_{1:D6}", fieldnr, itemnr), extension);
        }

        //get image for field item, if not found return NULL
        public static BitmapImage GetFieldItemImage(int fieldnr, int itemnr)
        {
            try
            {
                //images can change, look for jpg and png
                foreach (string extension in Enum.GetNames(typeof(ENImageFormats)))
                {
                    // Formats are tried in enum order, so if files in several formats exist, the
                    // first existing one is returned.
                    string path = System.IO.Path.Combine(FieldItemImagesPath, GetFieldImagePathPicture(fieldnr, itemnr, "." + extension));
                    if (File.Exists(path))
                        return UtilsImageConversion.GetImageFromPath(path, UtilsImageConversion.GetImageFormat(extension));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null FieldItemImagesPath rejected by Path.Combine, is
                // handled here, and the method then returns null.
                Utils.HandleException(ex);
            }
            return null;
        }
        
        //Delete existing image for this field and item, any extensions
        public static void DeleteFieldItemImage(int fieldnr, int itemnr)
        {
            try
            {
                // The ".*" pattern matches the item's image in any format, e.g. both
                // FITM_000012_000003.png and FITM_000012_000003.jpg.
                string[] images = Directory.GetFiles(FieldItemImagesPath, String.Format(CultureInfo.InvariantCulture, "FITM_{0:D6}_{1:D6}.*", fieldnr, itemnr)); 
                foreach(string image in images)
                {
                    try
                    {
                        // Attributes are reset to Normal first because File.Delete refuses
                        // read-only files.
                        if((File.GetAttributes(image) & FileAttributes.Normal)!=FileAttributes.Normal)
                            File.SetAttributes(image, FileAttributes.Normal);
                        File.Delete(image);
                    }
                    catch (IOException ex)
                    {
                        // An IOException is handled per file, so the remaining images are still
                        // attempted.
                        Utils.HandleExpectedException(ex, true);
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        //Delete existing images for this field, any extensions
        public static void DeleteFieldImages(int fieldnr)
        {
            try
            {
                // Here the item number is a wildcard, so every item image of the field in any
                // format matches, e.g. FITM_000012_000001.jpg and FITM_000012_000007.png.
                string[] images = Directory.GetFiles(FieldItemImagesPath, String.Format(CultureInfo.InvariantCulture, "FITM_{0:D6}_*.*", fieldnr));
                foreach (string image in images)
                {
                    try
                    {
                        if ((File.GetAttributes(image) & FileAttributes.Normal) != FileAttributes.Normal)
                            File.SetAttributes(image, FileAttributes.Normal);
                        File.Delete(image);
                    }
                    catch (IOException ex)
                    {
                        Utils.HandleExpectedException(ex, true);
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        //Copies a file from place to the image directory, deleting old images for this field and item
        public static void CopyImageToFieldItemImage(string image_path, int fieldnr, int itemnr)
        {
            try
            {
                // Deleting first keeps a stale image in another format from being found ahead of
                // the new one by GetFieldItemImage.
                DeleteFieldItemImage(fieldnr, itemnr);
                // The copy keeps the source extension. File.Copy without overwrite throws
                // IOException if the target still exists, which is handled below.
                File.Copy(image_path, System.IO.Path.Combine(FieldItemImagesPath, GetFieldImagePathPicture(fieldnr, itemnr, System.IO.Path.GetExtension(image_path))));
                // Sets the copy's attributes to Normal, clearing flags such as read-only that it
                // may carry from the source.
                File.SetAttributes(System.IO.Path.Combine(FieldItemImagesPath, GetFieldImagePathPicture(fieldnr, itemnr, System.IO.Path.GetExtension(image_path))), FileAttributes.Normal);
            }
            catch (IOException ex)
            {
                // Only IOException is caught here, so other exceptions reach the caller.
                Utils.HandleExpectedException(ex, true);
            }
        }

    }
}
