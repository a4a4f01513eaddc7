/*
 * Code-behind for the apply-load parameter view; it only loads its XAML, and callers set its
 * DataContext.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlApplyLoadParameters.xaml
    /// </summary>
    public partial class UserControlApplyLoadParameters : UserControl
    {
        public UserControlApplyLoadParameters()
        {
            InitializeComponent();
        }
    }
}
