/*
 * Code-behind for a WPF user control built purely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for MockSmemaConfigurationView.xaml
    /// </summary>
    public partial class MockSmemaConfigurationView : UserControl
    {
        public MockSmemaConfigurationView()
        {
            // Creates the declared elements from that markup.
            InitializeComponent();
        }
    }
}
