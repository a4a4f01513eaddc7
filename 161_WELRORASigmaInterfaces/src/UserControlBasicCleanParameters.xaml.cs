/*
 * Code-behind for a WPF user control. Its constructor only builds the XAML-defined layout through
 * InitializeComponent.
 */
namespace WELRORA.SigmaInterfaces
{
    using System.Windows;
    using System.Windows.Controls;

    using WELRORA.UtilsManaged;

    /// <summary>
    /// Interaction logic for UserControlBasicCleanParameters.xaml
    /// </summary>
    public partial class UserControlBasicCleanParameters : UserControl
    {
        public UserControlBasicCleanParameters()
        {
            InitializeComponent();
        }
    }
}
