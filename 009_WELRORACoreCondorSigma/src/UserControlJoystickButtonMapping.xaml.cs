/*
 * Code-behind for a joystick button mapping control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlJoystickButtonMapping.xaml
    /// </summary>
    public partial class UserControlJoystickButtonMapping : UserControl
    {
        public UserControlJoystickButtonMapping()
        {
            InitializeComponent();
        }
    }
}
