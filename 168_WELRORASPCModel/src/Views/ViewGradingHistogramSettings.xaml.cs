/*
 * Window code-behind whose constructor only loads the layout declared in its XAML markup.
 */
using System.Windows;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewGradingHistogramSettings.xaml
    /// </summary>
    public partial class ViewGradingHistogramSettings : Window
    {
        public ViewGradingHistogramSettings()
        {
            InitializeComponent();
        }
    }
}
