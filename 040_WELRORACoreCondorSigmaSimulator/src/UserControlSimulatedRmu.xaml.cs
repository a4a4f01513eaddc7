using System.Windows.Controls;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Shows the state of the simulated measurement unit it is made for.
    /// </summary>
    internal partial class UserControlSimulatedRmu : UserControl
    {
        public UserControlSimulatedRmu(SimulatedRMU simulatedRmu)
        {
            InitializeComponent();
            DataContext = simulatedRmu;
        }
    }
}
