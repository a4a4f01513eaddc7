/*
 * Code-behind for the digital input trigger view; it only loads the view's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.TriggerByDigitalInput
{
    public partial class UserControlTriggerByDigitalInput : System.Windows.Controls.UserControl
    {
        public UserControlTriggerByDigitalInput()
        {
            InitializeComponent();
        }
    }
}
