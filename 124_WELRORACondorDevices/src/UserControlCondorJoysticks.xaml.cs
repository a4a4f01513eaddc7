/*
 * Splits a CondorControllerBoardJoystick data context across four child joystick views, so each
 * view binds to one entry of JoystickValues. The split is redone whenever the control's
 * DataContext changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// Interaction logic for UserControlCondorJoysticks.xaml
    /// </summary>
    public partial class UserControlCondorJoysticks : UserControl
    {
        public UserControlCondorJoysticks()
        {
            InitializeComponent();
            DataContextChanged += UserControlCondorJoysticks_DataContextChanged;
        }

        void UserControlCondorJoysticks_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // For null or any other type, the children keep whatever contexts they had before.
            var condorControllerBoardJoystick = DataContext as CondorControllerBoardJoystick;
            if (condorControllerBoardJoystick != null)
            {
                joystickX.DataContext = condorControllerBoardJoystick.JoystickValues[0];
                joystickY.DataContext = condorControllerBoardJoystick.JoystickValues[1];
                // Z reads index 3 and P reads index 2, the reverse of their listing order.
                // JoystickValues must hold at least four entries.
                joystickZ.DataContext = condorControllerBoardJoystick.JoystickValues[3];
                joystickP.DataContext = condorControllerBoardJoystick.JoystickValues[2];
            }
        }
    }
}
