/*
 * Dialog that shows the SPC parameter editor for one statistical control property next to a help
 * panel. Its title is built from the property's screen name, result type and limit type. The
 * editor receives the passed object as its data context. The static OKPressed flag tells the
 * caller whether OK closed the window.
 */
using System;
using System.Windows;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Reflection;
using WELRORA.SharedClasses;
using WELRORA.MeasurementResultStats;
using WELRORA.Statistics;

namespace WELRORA.CondorSigma
{
    public partial class WindowSPCControlLimits : Window
    {
 
        public static bool OKPressed;

        public WindowSPCControlLimits()
        {
            InitializeComponent();
        }
        public WindowSPCControlLimits(Window owner, MeasurementResultStatisticalControlProperty mrsp)
            : this()
        {
            this.Owner = owner;
            // Reset on each construction, because the static flag may still hold true from an
            // earlier dialog.
            OKPressed = false;
            Title = String.Format(
                                    CondorSigma.Resources.F3_SPC_Parameters_for_0_result_type_1_and_2,
                                    mrsp.ScreenName,
                                    TestResultUtils.TestResultType2a(mrsp.TestResultType),
                                    CustomEnumTypeConverter<ENControlLimitTypes>.GetDescription(mrsp.PropertyStatisticsType));

            UserControlSPCParameters _userControlSPCParameters = new UserControlSPCParameters ();
            _userControlSPCParameters.DataContext = mrsp;
            groupSPCLimits.Content = _userControlSPCParameters;
            groupSPCHelp.Content = new UserControlSPCHelp();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, MethodInfo.GetCurrentMethod().Name);
            // Set only here, so closing the window any other way leaves it false.
            OKPressed = true;
            Close();
        }
    }

}
