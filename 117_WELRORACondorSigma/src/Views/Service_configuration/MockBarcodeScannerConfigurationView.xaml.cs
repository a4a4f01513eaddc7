/*
 * A WPF user control adding no code past loading XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for MockBarcodeScannerConfigurationView.xaml
    /// </summary>
    public partial class MockBarcodeScannerConfigurationView : UserControl
    {
        public MockBarcodeScannerConfigurationView()
        {
            // Named elements exist only after this call.
            InitializeComponent();
        }
    }
}
