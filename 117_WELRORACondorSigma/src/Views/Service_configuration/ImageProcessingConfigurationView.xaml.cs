/*
 * A WPF user control whose visual tree comes entirely from its XAML file.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for ImageProcessingConfigurationView.xaml
    /// </summary>
    public partial class ImageProcessingConfigurationView : UserControl
    {

        public ImageProcessingConfigurationView()
        {
            // Builds that tree at construction.
            InitializeComponent();
        }
    }
}
