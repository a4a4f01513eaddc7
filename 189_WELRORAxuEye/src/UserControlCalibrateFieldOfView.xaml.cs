/*
 * Code-behind for the field-of-view calibration user control; the constructor only loads the
 * XAML-defined layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.xuEye
{
    /// <summary>
    /// Interaction logic for UserControlCalibrateFieldOfView.xaml
    /// </summary>
    public partial class UserControlCalibrateFieldOfView : UserControl
    {
        public UserControlCalibrateFieldOfView()
        {
            InitializeComponent();
        }
    }
}
