/*
 * Code-behind for a window whose XAML layout is loaded by InitializeComponent; it adds no logic of
 * its own.
 */
using System.Windows;

namespace WELRORA.ConcentricityCorrectionWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewAdvancedConcentricityOptions.xaml
    /// </summary>
    public partial class ViewAdvancedConcentricityOptions : Window
    {
        public ViewAdvancedConcentricityOptions()
        {
            InitializeComponent();
        }
    }

}
