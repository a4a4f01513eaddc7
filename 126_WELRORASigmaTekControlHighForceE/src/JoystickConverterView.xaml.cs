/*
 * Code-behind for the joystick converter view; its constructor only loads the layout defined in
 * XAML.
 */
namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for JoystickConverterView.xaml
    /// </summary>
    public partial class JoystickConverterView : UserControl
    {
        public JoystickConverterView()
        {
            InitializeComponent();
        }
    }
}
