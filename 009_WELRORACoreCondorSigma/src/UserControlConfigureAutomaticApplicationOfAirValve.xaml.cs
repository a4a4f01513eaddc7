/*
 * Code-behind for a configuration view; its constructor does nothing except load the matching XAML
 * markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlConfigureAutomaticApplicationOfAirValve.xaml
    /// </summary>
    public partial class UserControlConfigureAutomaticApplicationOfAirValve : UserControl
    {
        public UserControlConfigureAutomaticApplicationOfAirValve()
        {
            InitializeComponent();
        }
    }
}
