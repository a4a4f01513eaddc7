/*
 * A grading overview window in which clicking the measurement picture or the autograde picture
 * opens a modal ViewWindowImage. Both click handlers go through one helper, which reuses the
 * clicked image's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowGradingOverview.xaml
    /// </summary>
    public partial class ViewWindowGradingOverview : Window
    {
        public ViewWindowGradingOverview()
        {
            InitializeComponent();
        }

        private void ShowPictureInWindow(Image img)
        {
            // sender as Image yields null when the event comes from an element that is not an
            // Image, and this check then skips opening the window.
            if (img != null)
            {
                // The new window gets the clicked image's DataContext, so it binds to the same
                // data object.
                UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowImage { DataContext = img.DataContext });
            }
        }

        private void ImageMeasPicture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowPictureInWindow(sender as Image);
        }

        private void AutogradePicture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowPictureInWindow(sender as Image);
        }

    }
}
