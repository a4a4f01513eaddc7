/*
 * WPF user control code-behind; its constructor only builds the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.Base
{
    public partial class UserControlDI160 : UserControl
    {
        public UserControlDI160()
        {
            InitializeComponent();
        }
    }
}
