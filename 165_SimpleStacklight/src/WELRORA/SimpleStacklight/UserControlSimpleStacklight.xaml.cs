/*
 * The code-behind only loads the control's XAML through InitializeComponent and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SimpleStacklight
{
    /// <summary>
    /// Interaction logic for UserControlSimpleStacklight.xaml
    /// </summary>
    public partial class UserControlSimpleStacklight : UserControl
    {
        public UserControlSimpleStacklight()
        {
            InitializeComponent();
        }
    }
}
