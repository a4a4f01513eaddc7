/*
 * Holds only the constructor of a WPF user control defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for AutoClamperConfigurationView.xaml
    /// </summary>
    public partial class AutoClamperConfigurationView : UserControl
    {
        public AutoClamperConfigurationView()
        {
            // Parses the markup into child elements.
            InitializeComponent();
        }
    }
}
