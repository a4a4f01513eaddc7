/*
 * Code-behind for a panel that shows one LMC axis. The constructor stores the SigmaTekBase and the
 * axis and makes the axis the data context, so the XAML bindings read from that axis.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Interaction logic for UserControlLMCAxis.xaml
    /// </summary>
    public partial class UserControlLMCAxis : UserControl
    {
        SigmaTekBase sigmaTek;
        LMCAxis lmcAxis;

        public UserControlLMCAxis() => InitializeComponent();
        public UserControlLMCAxis(SigmaTekBase sigmaTek, LMCAxis lmcAxis)
            : this()
        {
            this.sigmaTek = sigmaTek;
            this.lmcAxis = lmcAxis;
            this.DataContext = lmcAxis;
        }

    }
}
