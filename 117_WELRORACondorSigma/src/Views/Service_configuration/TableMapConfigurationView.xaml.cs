/*
 * Code-behind for a WPF user control whose UI is declared wholly in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for TableMapConfigurationView.xaml
    /// </summary>
    public partial class TableMapConfigurationView : UserControl
    {
        public TableMapConfigurationView()
        {
            // Builds that UI when constructed.
            InitializeComponent();
        }
    }
}
