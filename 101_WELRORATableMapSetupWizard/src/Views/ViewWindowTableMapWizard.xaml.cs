/*
 * Code-behind for the table map wizard window; its one constructor just builds the XAML content
 * through InitializeComponent.
 */
using System.Windows;

namespace WELRORA.TableMapSetupWizard.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowTableMapWizard.xaml
    /// </summary>
    public partial class ViewWindowTableMapWizard
    {
        #region Constructors

        public ViewWindowTableMapWizard()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
