/*
 * Code-behind for a WPF user control with an interval. Its constructor only builds the
 * XAML-defined layout through InitializeComponent.
 */
namespace WELRORA.SigmaInterfaces
{
    using System.Windows;
    using System.Windows.Controls;

    using WELRORA.UtilsManaged;

    /// <summary>
    /// Interaction logic for UserControlBasicCleanParametersWithInterval.xaml
    /// </summary>
    public partial class UserControlBasicCleanParametersWithInterval : UserControl
    {
        public UserControlBasicCleanParametersWithInterval()
        {
            InitializeComponent();
        }
    }
}
