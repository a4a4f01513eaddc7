using System;
using System.Globalization;
using System.IO;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Names of the pictures of field items in the field item images folder:
    /// FITM_(field nr, 6 digits)_(item nr, 6 digits).(extension), as the result code pictures in
    /// <see cref="ResultcodeUtilities"/>.
    /// </summary>
    public static class FieldItemUtilities
    {
        /// <summary>
        /// Field 12, item 3 and "png" give FITM_000012_000003.png; "???" gives a search pattern.
        /// </summary>
        public static string GetFieldImagePicture(int fieldnr, int itemnr, string extension)
        {
            return string.Format(CultureInfo.InvariantCulture, "FITM_{0:D6}_{1:D6}.{2}", fieldnr, itemnr, extension);
        }

        /// <summary>
        /// Deletes the pictures of the item, whatever their extension; a file that can't be
        /// deleted is skipped.
        /// </summary>
        public static void DeleteFieldItemImage(ISPCFieldItems fieldItem)
        {
            string dir = SPCModel.GetApplicationDirectories()?.FieldItemImagesDir;
            if (fieldItem == null || string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return;
            }
            foreach (string image in Directory.GetFiles(dir, GetFieldImagePicture(fieldItem.FieldNr, fieldItem.ItemNr, "*")))
            {
                try
                {
                    File.SetAttributes(image, FileAttributes.Normal);
                    File.Delete(image);
                }
                catch (IOException ex)
                {
                    Utils.HandleExpectedException(ex, true);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Utils.HandleExpectedException(ex, true);
                }
            }
        }
    }
}
