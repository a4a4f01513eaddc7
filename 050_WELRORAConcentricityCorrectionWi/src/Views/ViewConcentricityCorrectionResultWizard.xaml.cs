/*
 * Code-behind for the result window; the constructor only loads its XAML layout, so all behaviour
 * is defined elsewhere.
 */
using System.Windows;

namespace WELRORA.ConcentricityCorrectionWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewConcentricityCorrectionResultWizard.xaml
    /// </summary>
    public partial class ViewConcentricityCorrectionResultWizard : Window
    {
        public ViewConcentricityCorrectionResultWizard()
        {
            InitializeComponent();
        }
    }

}
