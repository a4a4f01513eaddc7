/*
 * WPF window whose constructor only loads the layout defined in its XAML markup.
 */
using System.Windows;

namespace WELRORA.CondorSigma.Views
{


    public partial class ViewSystemSafeWizard : Window
    {
        #region Constructors

        public ViewSystemSafeWizard()
        {
            // Must run before any code touches elements named in the XAML.
            InitializeComponent();
        }

        #endregion
    }
}
