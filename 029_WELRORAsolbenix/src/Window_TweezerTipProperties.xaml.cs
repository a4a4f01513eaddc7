/*
 * Properties dialog bound directly to one tweezer tip, so every edit lands in the caller's object
 * without a separate apply step. In service mode a panel lets the user replace the tip's normal or
 * close-up picture with an image file picked from disk and resized before storing. Saving is left
 * to the code that opened the dialog.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using WELRORA.UtilsManaged;

namespace WELRORA.solbenix
{
    /// <summary>
    /// Interaction logic for Window_TweezerTipProperties.xaml
    /// </summary>
    public partial class Window_TweezerTipProperties : Window
    {
        const string fileFilter = "Image file (*.jpg,*.gif)|*.jpg;*.gif";
        TweezerTip Tip;

        public Window_TweezerTipProperties(Window owner, TweezerTip tweezerTip,bool service)
        {
            InitializeComponent();
            Utils.CopyWindowStyle(this, owner);

            // Binding works on the caller's instance itself, so changes are not undone when the
            // window closes.
            this.DataContext = tweezerTip;
            Tip = tweezerTip;
            stpnlAddImages.Visibility = service ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region ChangeTipImage
        /// <summary>
        /// Returns null when the dialog is cancelled or the chosen file is gone.
        /// </summary>
        private byte[] GetNewImage()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = fileFilter;
            // Both a cancelled dialog and a file that has vanished since it was picked lead to the
            // null return below.
            if (dialog.ShowDialog() == true && File.Exists(dialog.FileName))
            {
                FileInfo dialogFile = new FileInfo(dialog.FileName);
                string fileName = dialogFile.FullName;
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    // The picture is stored as resized image bytes, 110 by 110, not as a path to
                    // the file.
                    return LocalUtils.ResizeImage(fileName, 110, 110);
                }
            }

            return null;
        }
        private void btnChangeImage(object sender, RoutedEventArgs e)
        {
            byte[] newImage = GetNewImage();
            // On null the previous image is kept, so cancelling the file dialog changes nothing.
            if (newImage != null)
            {
                Tip.ImageOfTweezerTip = newImage;
            }
        }

        private void btnChangeCloseUpImage(object sender, RoutedEventArgs e)
        {
            byte[] newImage = GetNewImage();
            if (newImage != null)
            {
                Tip.ImageOfTweezerTipCloseUp = newImage;
            }
        }
        #endregion
    }
}
