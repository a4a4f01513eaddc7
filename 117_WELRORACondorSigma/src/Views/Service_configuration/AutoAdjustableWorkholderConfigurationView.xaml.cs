/*
 * A logic-free WPF user control whose content is declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for AutoAdjustableWorkholderConfigurationView.xaml
    /// </summary>
    public partial class AutoAdjustableWorkholderConfigurationView : UserControl
    {
        public AutoAdjustableWorkholderConfigurationView()
        {
            // Builds the element tree from that XAML.
            InitializeComponent();
        }
    }
}
