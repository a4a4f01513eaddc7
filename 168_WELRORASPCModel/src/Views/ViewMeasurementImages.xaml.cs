using System.Windows;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewMeasurementImages.xaml
    /// </summary>
    public partial class ViewMeasurementImages : Window
    {
        public ViewMeasurementImages()
        {
            // Builds the window from its XAML before it is shown.
            InitializeComponent();
        }
    }
}
