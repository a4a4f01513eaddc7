/*
 * WPF user control whose constructor only builds its XAML-defined layout through
 * InitializeComponent and adds no logic of its own.
 */
namespace WELRORA.CommonVisiosens
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UserControlSettingsStoredOnPc.xaml
    /// </summary>
    public partial class UserControlSettingsStoredOnPc : UserControl
    {
        public UserControlSettingsStoredOnPc()
        {
            InitializeComponent();
        }

    }
}
