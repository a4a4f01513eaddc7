/*
 * Code-behind for a simulated sensor panel that only builds its XAML content.
 */
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class UserControlSimulatedSensor : UserControl
    {
        public UserControlSimulatedSensor()
        {
            InitializeComponent();
        }
    }
}
