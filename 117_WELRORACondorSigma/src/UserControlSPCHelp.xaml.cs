/*
 * Code-behind for a help view that only loads its XAML content and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSPCHelp.xaml
    /// </summary>
    public partial class UserControlSPCHelp : UserControl
    {
        public UserControlSPCHelp()
        {
            InitializeComponent();
        }
    }
}
