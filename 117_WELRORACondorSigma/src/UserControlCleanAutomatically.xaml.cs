/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlCleanAutomatically.xaml
    /// </summary>
    public partial class UserControlCleanAutomatically : UserControl
    {
        public UserControlCleanAutomatically()
        {
            InitializeComponent();
        }
    }
}
