/*
 * Production panel for one linear axis. Its two buttons log the operator action and call
 * SigmaTester_TestMotordriver on the stored motherboard, passing false for the clockwise button
 * and true for the counter-clockwise one.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlManualControlLinearAxesProduction.xaml
    /// </summary>
    public partial class UserControlManualControlLinearAxesProduction : UserControl
    {
        private readonly Motherboard motherboard;

        private readonly BaseAxisLinear axisLinear;

        public UserControlManualControlLinearAxesProduction()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The readonly fields are set only here; an instance made with the parameterless
        /// constructor keeps both null.
        /// </summary>
        public UserControlManualControlLinearAxesProduction(Motherboard motherboard, BaseAxisLinear axisLinear)
            : this()
        {
            this.motherboard = motherboard;
            this.axisLinear = axisLinear;
        }

        private void btnXTurnCW_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            motherboard.SigmaTester_TestMotordriver(axisLinear.AxisId, false);
        }

        private void btnXTurnCCW_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            motherboard.SigmaTester_TestMotordriver(axisLinear.AxisId, true);
        }
    }
}
