/*
 * Code-behind for the plain wizard, a UserControl rather than a window; the constructor only loads
 * its XAML layout.
 */
using System.Windows.Controls;

namespace WELRORA.ConcentricityCorrectionWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewConcentricityCorrectionWizard.xaml
    /// </summary>
    public partial class ViewConcentricityCorrectionWizard : UserControl
    {
        public ViewConcentricityCorrectionWizard()
        {
            InitializeComponent();
        }
    }

}
