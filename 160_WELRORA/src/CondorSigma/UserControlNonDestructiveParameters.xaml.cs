/*
 * A WPF user control whose code-behind only loads its XAML-defined layout when it is constructed.
 */
using System.Windows.Controls;

namespace WELRORA.CondorSigma
{

    /// <summary>
    /// Interaction logic for UserControlNonDestructiveParameters.xaml
    /// </summary>
    public partial class UserControlNonDestructiveParameters : UserControl
    {
        public UserControlNonDestructiveParameters()
        {
            // Named child elements stay null until this call runs.
            InitializeComponent();
        }
    }

}
