/*
 * Wraps a field item together with an optional picture for WPF binding. Unless told otherwise, the
 * constructor stores the item and calls LoadImage. LoadImage builds a search pattern from the
 * field and item numbers, looks in the field-item images directory and converts the first matching
 * file to a BitmapSource.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    public class FieldItemWithPicture : SimpleINotifyPropertyChangedImplementation
    {
        private BitmapSource _image;

        public ISPCFieldItems SPCFieldItem { get; set; }

        public BitmapSource Image
        {
            get => _image;
            set
            {
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        public FieldItemWithPicture(ISPCFieldItems spcitem, bool imagerequired = true)
        {
            // For a null item the constructor returns early and leaves SPCFieldItem null, so
            // calling LoadImage on such an instance throws.
            if (spcitem == null)
                return;

            SPCFieldItem = spcitem;
            if (imagerequired)
                LoadImage();
        }

        public void LoadImage()
        {
            var searchstring = FieldItemUtilities.GetFieldImagePicture(SPCFieldItem.FieldNr, SPCFieldItem.ItemNr, "???");
            var files = Directory.GetFiles(SPCModel.GetApplicationDirectories().FieldItemImagesDir, searchstring);
            // If several files match, only the first one returned is used. If none match, Image is
            // reset to null.
            if (files != null && files.Length>0)
            {
                var image = new System.Drawing.Bitmap(files[0]);
                Image = ImageUtils.ConvertBitmapToBitmapSource(image);
            }
            else
            {
                Image = null;
            }
        }
    }
}
