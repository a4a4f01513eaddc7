/*
 * Code-behind whose constructor only loads the view's XAML content through InitializeComponent.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlConfigurationItems.xaml
    /// </summary>
    public partial class UserControlConfigurationItems : UserControl
    {
        public UserControlConfigurationItems()
        {
            InitializeComponent();
        }
    }
}
