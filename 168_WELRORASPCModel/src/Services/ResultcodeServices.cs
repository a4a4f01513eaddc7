/*
 * Offers helpers for result codes: a modal dialog for editing result code groups, a mapping from
 * digit keys to result code numbers, and file operations on the pictures stored in the
 * application's result code images directory. Pictures are found with search patterns produced by
 * ResultcodeUtilities, so each operation acts on every file that matches. Swapping two codes'
 * pictures goes through temporary .tmp names, so neither set overwrites the other.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Diagnostics;
using System.Collections.Generic;

using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    /// <summary>
    /// For calling Services for Resultcodes
    /// </summary>
    public static class ResultcodeServices
    {
        /// <summary>
        /// Filled on the first non-null call of KeyboardKeyUpToResultcodeNr and only read
        /// afterwards. It maps both the top-row digit keys and the numeric keypad digits to the
        /// numbers 0 to 9.
        /// </summary>
        private static Dictionary<Key, byte> KeyboardToResultcode = new Dictionary<Key, byte>();

        /// <summary>
        /// For showing a window with buttons for choosing resultcodes.
        /// </summary>
        public static void ShowWindowResultcodeGroupdata(ViewModelResultcodeGroupEditor vm)
        {
            var wrp = new ViewResultcodeGroupData
            {
                DataContext = vm
            };
            // The dialog is modal and nothing is returned; any edits remain in the given view
            // model.
            wrp.WrapAroundShowDialogWindow();
        }

        public static byte? KeyboardKeyUpToResultcodeNr(KeyEventArgs key)
        {
            // A null event selects no result code.
            if (key == null) return null;

            // The table is empty only before its first fill, so later calls skip all twenty
            // additions.
            if (KeyboardToResultcode.Count == 0)
            {
                KeyboardToResultcode.Add(Key.D0, 0);
                KeyboardToResultcode.Add(Key.D1, 1);
                KeyboardToResultcode.Add(Key.D2, 2);
                KeyboardToResultcode.Add(Key.D3, 3);
                KeyboardToResultcode.Add(Key.D4, 4);
                KeyboardToResultcode.Add(Key.D5, 5);
                KeyboardToResultcode.Add(Key.D6, 6);
                KeyboardToResultcode.Add(Key.D7, 7);
                KeyboardToResultcode.Add(Key.D8, 8);
                KeyboardToResultcode.Add(Key.D9, 9);
                KeyboardToResultcode.Add(Key.NumPad0, 0);
                KeyboardToResultcode.Add(Key.NumPad1, 1);
                KeyboardToResultcode.Add(Key.NumPad2, 2);
                KeyboardToResultcode.Add(Key.NumPad3, 3);
                KeyboardToResultcode.Add(Key.NumPad4, 4);
                KeyboardToResultcode.Add(Key.NumPad5, 5);
                KeyboardToResultcode.Add(Key.NumPad6, 6);
                KeyboardToResultcode.Add(Key.NumPad7, 7);
                KeyboardToResultcode.Add(Key.NumPad8, 8);
                KeyboardToResultcode.Add(Key.NumPad9, 9);
            }

            // Example: D7 and NumPad7 both give 7. Any key outside the twenty digit keys, such as
            // a letter, gives null and is not logged.
            if (KeyboardToResultcode.TryGetValue(key.Key, out byte code))
            {
                Trace.WriteLine($"Keyboard, result code selection key pressed: [{key.Key}], selects result code nr {code}.");
                return code;
            }

            return null;
        }

        public static void CopyResultcodePicturesToGroup(int fromgroupnr, int togroupnr)
        {
            // Copying a group onto itself would copy each file onto its own name, so the method
            // returns at once.
            if (fromgroupnr == togroupnr) return;
            // Every file matching the source group's pattern is copied to the same name with the
            // group number changed; an existing target is overwritten.
            var pictures = Directory.GetFiles(SPCModel.GetApplicationDirectories().ResultcodeImagesDir, ResultcodeUtilities.GetResultcodeGroupPicture(fromgroupnr));
            if (pictures != null && pictures.Length > 0)
            {
                foreach (string fromfilename in pictures)
                {
                    string tofilename = ResultcodeUtilities.ChangeGroupNumberInFilename(fromfilename, fromgroupnr, togroupnr);
                    File.Copy(fromfilename, tofilename, true);
                }
            }
        }

        public static void DeleteResultcodePicturesForGroup(int groupnr)
        {
            // Every file in the result code images directory matching the group's picture pattern
            // is deleted.
            var pictures = Directory.GetFiles(SPCModel.GetApplicationDirectories().ResultcodeImagesDir, ResultcodeUtilities.GetResultcodeGroupPicture(groupnr));
            if (pictures != null && pictures.Length > 0)
            {
                foreach (string filename in pictures)
                {
                    File.Delete(filename);
                }
            }
        }

        public static void DeleteResultcodePicture(int groupnr, byte codenr)
        {
            // Only files matching the pattern for this group and code are deleted.
            var pictures = Directory.GetFiles(SPCModel.GetApplicationDirectories().ResultcodeImagesDir, ResultcodeUtilities.GetResultcodePicture(groupnr, codenr));
            if (pictures != null && pictures.Length > 0)
            {
                foreach (string filename in pictures)
                {
                    File.Delete(filename);
                }
            }
        }

        public static void ExchangeResultcodePictures(int ex1groupnr, byte ex1codenr, int ex2groupnr, byte ex2codenr)
        {
            // The swap runs in phases. Both codes' pictures are first renamed to .tmp files
            // carrying the other code's name, and only then does each .tmp file lose its suffix.
            // Both originals leave their names before any final name is written, so neither
            // overwrites the other.
            string picturepath = SPCModel.GetApplicationDirectories().ResultcodeImagesDir;

            /*** Delete superfluous files from pseudo-temporary location ***/
            string[] diskcontents_pictempsuper = Directory.GetFiles(picturepath, "*.tmp");
            // Leftover .tmp files for any code are removed first, so the last phases cannot pick
            // them up and rename them into pictures.
            foreach (string temporaryimagesuper in diskcontents_pictempsuper)
            {
                try
                {
                    // A file whose attributes lack the Normal flag, for example one marked
                    // read-only, is reset to Normal before it is deleted or moved.
                    if ((File.GetAttributes(temporaryimagesuper) & FileAttributes.Normal) != FileAttributes.Normal)
                        File.SetAttributes(temporaryimagesuper, FileAttributes.Normal);
                    File.Delete(temporaryimagesuper);
                }
                catch (IOException saveexc)
                {
                    // An IOException for one file is handled and the loop carries on with the
                    // rest; other exceptions leave the method.
                    Utils.HandleException(saveexc);
                }
            }
            /*** Delete superfluous files from pseudo-temporary location ***/

            /*** Move file 1 ***/
            string[] diskcontents_pic1 = Directory.GetFiles(picturepath, ResultcodeUtilities.GetResultcodePicture(ex1groupnr, ex1codenr));
            foreach (string picture1 in diskcontents_pic1)
            {
                try
                {
                    if ((File.GetAttributes(picture1) & FileAttributes.Normal) != FileAttributes.Normal)
                        File.SetAttributes(picture1, FileAttributes.Normal);
                    // The temporary name is code 2's picture name with code 1's extension, passed
                    // without its dot, plus ".tmp".
                    string tmpfilename = Path.Combine(picturepath, ResultcodeUtilities.GetResultcodePicture(ex2groupnr, ex2codenr, Path.GetExtension(picture1).Replace(".", string.Empty)) + ".tmp");
                    // A temporary file already under that name is deleted first, because File.Move
                    // does not overwrite an existing file.
                    if (File.Exists(tmpfilename))
                        File.Delete(tmpfilename);
                    if (File.Exists(picture1))
                    {
                        File.Move(picture1, tmpfilename);
                        Trace.WriteLine("Result code image '" + picture1 + " moved to temporary file '" + tmpfilename + "'");

                    }
                }
                catch (IOException saveexc)
                {
                    Utils.HandleExpectedException(saveexc, true);
                }
            }
            /*** Move file 1 ***/

            /*** Move file 2 ***/
            string[] diskcontents_pic2 = Directory.GetFiles(picturepath, ResultcodeUtilities.GetResultcodePicture(ex2groupnr, ex2codenr));
            foreach (string picture2 in diskcontents_pic2)
            {
                try
                {
                    if ((File.GetAttributes(picture2) & FileAttributes.Normal) != FileAttributes.Normal)
                        File.SetAttributes(picture2, FileAttributes.Normal);
                    // The mirror of the first move: code 2's pictures get code 1's name with code
                    // 2's extension and a .tmp suffix.
                    string tmpfilename = Path.Combine(picturepath, ResultcodeUtilities.GetResultcodePicture(ex1groupnr, ex1codenr, Path.GetExtension(picture2).Replace(".", string.Empty)) + ".tmp");
                    if (File.Exists(tmpfilename))
                        File.Delete(tmpfilename);
                    if (File.Exists(picture2))
                    {
                        File.Move(picture2, tmpfilename);
                        Trace.WriteLine("Result code image '" + picture2 + "' moved to temporary file '" + tmpfilename + "'");
                    }
                }
                catch (IOException saveexc)
                {
                    Utils.HandleExpectedException(saveexc, true);
                }
            }
            /*** Move file 2 ***/

            /*** Move temp 1 ***/
            string[] diskcontents_pictemp1 = Directory.GetFiles(picturepath, ResultcodeUtilities.GetResultcodePicture(ex1groupnr, ex1codenr) + ".tmp");
            // The .tmp files named for code 1 now hold what were code 2's pictures.
            foreach (string temporaryimage1 in diskcontents_pictemp1)
            {
                try
                {
                    if ((File.GetAttributes(temporaryimage1) & FileAttributes.Normal) != FileAttributes.Normal)
                        File.SetAttributes(temporaryimage1, FileAttributes.Normal);
                    // Dropping the last four characters strips ".tmp", leaving the final picture
                    // name with the extension it carried.
                    string tmpfilename = temporaryimage1.Substring(0, temporaryimage1.Length - 4);
                    // Any file already under the final name is deleted so the move can go through.
                    if (File.Exists(tmpfilename))
                        File.Delete(tmpfilename);
                    if (File.Exists(temporaryimage1))
                    {
                        File.Move(temporaryimage1, tmpfilename);
                        Trace.WriteLine("Temporary file for result code image '" + temporaryimage1 + "' moved to result code image file '" + tmpfilename + "'");
                    }
                }
                catch (IOException saveexc)
                {
                    Utils.HandleExpectedException(saveexc, true);
                }
            }
            /*** Move temp 1 ***/

            /*** Move temp 2 ***/
            string[] diskcontents_pictemp2 = Directory.GetFiles(picturepath, ResultcodeUtilities.GetResultcodePicture(ex2groupnr, ex2codenr) + ".tmp");
            // The same step for the .tmp files named for code 2, which now hold what were code 1's
            // pictures.
            foreach (string temporaryimage2 in diskcontents_pictemp2)
            {
                try
                {
                    if ((File.GetAttributes(temporaryimage2) & FileAttributes.Normal) != FileAttributes.Normal)
                        File.SetAttributes(temporaryimage2, FileAttributes.Normal);
                    string tmpfilename = temporaryimage2.Substring(0, temporaryimage2.Length - 4);
                    if (File.Exists(tmpfilename))
                        File.Delete(tmpfilename);
                    if (File.Exists(temporaryimage2))
                    {
                        File.Move(temporaryimage2, tmpfilename);
                        Trace.WriteLine("Temporary file for result code image '" + temporaryimage2 + "' moved to result code image file '" + tmpfilename + "'");
                    }
                }
                catch (IOException saveexc)
                {
                    Utils.HandleExpectedException(saveexc, true);
                }
            }
            /*** Move temp 2 ***/
        }

    }
}
