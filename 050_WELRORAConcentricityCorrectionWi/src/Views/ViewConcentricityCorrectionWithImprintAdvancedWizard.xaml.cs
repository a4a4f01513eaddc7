/*
 * Code-behind for the advanced imprint window; the constructor only calls InitializeComponent to
 * load the XAML layout.
 */
using System.Windows;

namespace WELRORA.ConcentricityCorrectionWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewConcentricityCorrectionWithImprintAdvancedWizard.xaml
    /// </summary>
    public partial class ViewConcentricityCorrectionWithImprintAdvancedWizard : Window
    {
        public ViewConcentricityCorrectionWithImprintAdvancedWizard()
        {
            InitializeComponent();
        }
    }

}
