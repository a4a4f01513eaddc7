/*
 * A view whose elements come from XAML; constructing it only builds them.
 */
using System.Windows.Controls;

namespace WELRORA.SigmaTek.Base
{
    public partial class UserControlPLC_Info : UserControl
    {
        public UserControlPLC_Info()
        {
            InitializeComponent();
        }
    }
}
