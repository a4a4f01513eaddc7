/*
 * Code-behind for the imprint wizard window; the constructor only calls InitializeComponent, and
 * its view model is set as the DataContext elsewhere.
 */
using System.Windows;

namespace WELRORA.ConcentricityCorrectionWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewConcentricityCorrectionWithImprintWizard.xaml
    /// </summary>
    public partial class ViewConcentricityCorrectionWithImprintWizard : Window
    {
        public ViewConcentricityCorrectionWithImprintWizard()
        {
            InitializeComponent();
        }

    }

}
