using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SPCTokenExportFormatter.UserControls
{
    /// <summary>
    /// Lógica de interacción para UserControlSeparator.xaml
    /// </summary>
    public partial class UserControlSeparator : UserControl
    {
        public UserControlSeparator()
        {
            InitializeComponent();
        }
    }
}
