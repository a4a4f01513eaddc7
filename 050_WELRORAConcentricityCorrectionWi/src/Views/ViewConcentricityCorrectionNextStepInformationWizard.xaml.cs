/*
 * Code-behind for the next-step information window; the constructor only loads the XAML layout
 * through InitializeComponent.
 */
using System.Windows;

namespace WELRORA.ConcentricityCorrectionWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewConcentricityCorrectionNextStepInformationWizard.xaml
    /// </summary>
    public partial class ViewConcentricityCorrectionNextStepInformationWizard : Window
    {
        public ViewConcentricityCorrectionNextStepInformationWizard()
        {
            InitializeComponent();
        }
    }

}
