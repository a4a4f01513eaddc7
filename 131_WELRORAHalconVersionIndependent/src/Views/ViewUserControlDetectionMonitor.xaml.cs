/*
 * Shows an image loaded from a file path in image_Halcon, or clears it when the file is absent.
 */
using System; 
using System.Windows; 
using WELRORA.SharedClasses; 
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows.Controls; 
using System.IO;

namespace WELRORA.Halcon.VersionIndependent.Views
{
    /// <summary>
    /// ViewUserControlDetectionMonitor.xaml
    /// </summary>
    public partial class ViewUserControlDetectionMonitor : UserControl
    {
        public ViewUserControlDetectionMonitor()
        {
            InitializeComponent();
        }

        public void Update(string imagePath)
        {
            // The load and the assignment to image_Halcon.Source both run inside the Action given
            // to WpfControlExtensions.Invoke, not directly in Update.
            WpfControlExtensions.Invoke(new Action(() =>
            {
                try
                {
                    // A missing file or a null or empty path makes File.Exists false, so the old
                    // image is cleared rather than kept.
                    if (File.Exists(imagePath))
                    {
                        image_Halcon.Source = UtilsImageConversion.GetImageFromPath(imagePath, UtilsImageConversion.GetImageFormat("png"));
                    }
                    else
                    {
                        image_Halcon.Source = null;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }));
        }

    }
}
