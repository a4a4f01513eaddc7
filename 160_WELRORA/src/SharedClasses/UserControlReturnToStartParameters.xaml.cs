/*
 * Code-behind that only loads the return-to-start parameters XAML.
 */
using System.Windows.Controls;

namespace WELRORA.SharedClasses
{
    public partial class UserControlReturnToStartParameters : UserControl
    {
        public UserControlReturnToStartParameters()
        {
            InitializeComponent();
        }
    }
}
