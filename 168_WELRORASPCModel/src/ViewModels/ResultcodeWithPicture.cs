/*
 * Wraps one ISPCResultcode for display, adding its picture as a WPF BitmapSource and two shortcut
 * texts derived from its Key. The picture is found on disk in the result code image folder, using
 * the group and code number pattern from ResultcodeUtilities. GetImage copies a file chosen by the
 * user there under that name, DelImage removes it through ResultcodeServices, and LoadImage reads
 * the first match. Because the file name depends on CodeNr, callers that change the number call
 * LoadImage and RefreshKeyboardStrings afterwards.
 */
using System;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using System.Windows.Media.Imaging;
using WELRORA.UtilsManaged45;
using System.IO;
using WELRORA.SPCModel.Services;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Media.Effects;
using System.Windows;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    public class ResultcodeWithPicture : SimpleINotifyPropertyChangedImplementation
    {
        private BitmapSource _image;

        public ISPCResultcode SPCResultcode { get; private set; }


        public BitmapSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// For a wrapped code, exactly one of this and KeyboardShortcut is non-null: this one holds
        /// the Key text when the Key is outside 0 to 9.
        /// </summary>
        public String NoKeyboardShortcut
        {
            get
            {
                if (SPCResultcode == null)
                {
                    return null;
                }
                else
                {
                    return IsKeyboardShortcut(SPCResultcode.Key) ? null : SPCResultcode?.Key.ToString();
                }
            }
        }

        public String KeyboardShortcut
        {
            get
            {
                if (SPCResultcode == null)
                {
                    return null;
                }
                else
                {
                    return IsKeyboardShortcut(SPCResultcode.Key) ? SPCResultcode?.Key.ToString() : null;
                }
            }
        }

        /// <summary>
        /// Keys 0 to 9 inclusive count as shortcuts; for example, 7 does, while 10 and -1 do not.
        /// </summary>
        private bool IsKeyboardShortcut(int nr)
        {
            return (nr >= 0 && nr <= 9);
        }

        public ResultcodeWithPicture(ISPCResultcode spcresultcode)
        {
            // A null argument returns early, which leaves SPCResultcode null and Image unset.
            if (spcresultcode == null)
            {
                return;
            }
            SPCResultcode = spcresultcode;

            LoadImage();
        }

        public void RefreshKeyboardStrings()
        {
            OnPropertyChanged(nameof(NoKeyboardShortcut));
            OnPropertyChanged(nameof(KeyboardShortcut));
        }

        public void UpdateKeyboardShortcuts()
        {
            OnPropertyChanged(nameof(NoKeyboardShortcut));
            OnPropertyChanged(nameof(KeyboardShortcut));
        }

        //Image manipulation methods

        public void GetImage()
        {
            IApplicationDirectories appdirs = SPCModel.GetApplicationDirectories();
            if (appdirs != null)
            {
                // Opens a picker that starts in the picture folder with a *.wmf filter. A
                // cancelled choice or a missing file leaves the picture unchanged.
                String filename = UtilsImageConversion.GetImageDialog(appdirs.PictureDir, "*.wmf");

                if (File.Exists(filename))
                {
                    // Extension without its dot, so a.wmf gives wmf and the copy is named
                    // RCOD_<group>_<code>.wmf.
                    String extension = Path.GetExtension(filename).Replace(".", string.Empty);

                    String imagepath = Path.Combine(appdirs.ResultcodeImagesDir, ResultcodeUtilities.GetResultcodePicture(SPCResultcode.GroupNr, SPCResultcode.CodeNr, extension));
                    // The old picture is deleted first because File.Copy without overwrite throws
                    // if the target exists, and a picture with a different extension would also
                    // match LoadImage's pattern.
                    DelImage();
                    File.Copy(filename, imagepath);
                    LoadImage();
                }
            }
        }

        public void DelImage()
        {
            ResultcodeServices.DeleteResultcodePicture(SPCResultcode.GroupNr, SPCResultcode.CodeNr);
            Image = null;
        }

        public void LoadImage()
        {
            String resultcodeimage = ResultcodeUtilities.GetResultcodePicture(SPCResultcode.GroupNr, SPCResultcode.CodeNr, "???");

            // The '???' extension matches any three-character extension; when several files match,
            // the first one returned is used.
            string[] files = Directory.GetFiles(SPCModel.GetApplicationDirectories().ResultcodeImagesDir, resultcodeimage);

            if (files != null && files.Length > 0)
            {

                // Disposing the Bitmap after conversion releases the file lock that System.Drawing
                // holds, so the file can later be deleted or replaced.
                using (Bitmap bitmap = new Bitmap(files[0]))
                {
                   
                    Image = ImageUtils.ConvertBitmapWithTransparantPixelsToBitmapSource(bitmap);
                }
            }
            else
            {
                Image = null;
            }


        }
    }
}
