/*
 * Code-behind for the information window that wraps either wizard; the constructor only loads its
 * XAML layout with InitializeComponent.
 */
using System.Windows;

namespace WELRORA.ConcentricityCorrectionWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewConcentricityCorrectionWithImprintInformationWizard.xaml
    /// </summary>
    public partial class ViewConcentricityCorrectionWithImprintInformationWizard : Window
    {
        public ViewConcentricityCorrectionWithImprintInformationWizard()
        {
            InitializeComponent();
        }
    }

}
