/*
 * Settings panel code-behind that only builds its XAML; the main panel sets its data context.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class UserControlSettings : UserControl
    {
        public UserControlSettings()
        {
            InitializeComponent();
        }
    }
}
