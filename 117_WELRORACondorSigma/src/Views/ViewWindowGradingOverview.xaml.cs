/*
 * Opens a modal image window for a picture the user clicks with the left mouse button. Both
 * picture handlers share one helper, which gives the new window the clicked Image's data context
 * and waits until that window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma.Views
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
            if (img != null)
            {
                ViewWindowImage imageWindow = new ViewWindowImage();
                // The image window gets the same bound data as the clicked picture. A sender that
                // is not an Image arrives here as null, and then no window opens.
                imageWindow.DataContext = img.DataContext;
                imageWindow.ShowDialog();
            }
        }

        private void imageMeasPicture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            ShowPictureInWindow(img);
        }

        private void autogradePicture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            ShowPictureInWindow(img);
        }

        private void txtPercentage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
