/*
 * Code-behind for a WPF user control with only a constructor; its UI is defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for BarcodeScannerLoadportConfigurationView.xaml
    /// </summary>
    public partial class BarcodeScannerLoadportConfigurationView : UserControl
    {
        public BarcodeScannerLoadportConfigurationView()
        {
            // Creates the controls from markup.
            InitializeComponent();
        }
    }
}
