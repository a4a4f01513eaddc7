/*
 * Code-behind for the EPT equipment status view, which only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
    public partial class UserControlViewEPTStatus : UserControl
    {
        public UserControlViewEPTStatus()
        {
            InitializeComponent();
        }
    }
}
