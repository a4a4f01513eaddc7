/*
 * Code-behind for a WPF user control whose content and layout come entirely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Lib
{
    /// <summary>
    /// UserControlNonDestructiveParameters.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlNonDestructiveParameters : UserControl
    {
        public UserControlNonDestructiveParameters()
        {
            // Loads the XAML-declared elements; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
