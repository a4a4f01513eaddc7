/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for LoadportConfigurationView.xaml
    /// </summary>
    public partial class LoadportConfigurationView : UserControl
    {

        public LoadportConfigurationView()
        {
            // Without this call the control stays empty.
            InitializeComponent();
        }
    }
}
