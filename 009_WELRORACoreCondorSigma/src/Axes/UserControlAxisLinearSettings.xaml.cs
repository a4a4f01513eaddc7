/*
 * A WPF control edits the temperature and humidity correction of one linear axis. It binds to that
 * axis's correction parameter object and forwards the values to the motherboard. Enable and
 * Disable only change the local Enabled flag. Send pushes the global and per-axis values while the
 * correction is enabled, then switches the correction on or off to match the flag. Any failure
 * during sending is passed to Utils.HandleException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma.Axes
{
    /// <summary>
    /// Interaction logic for UserControlTemperatureCorrectionLinearAxis.xaml
    /// </summary>
    internal partial class UserControlTemperatureCorrectionLinearAxis : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// This field is assigned only by the two-argument constructor.
        /// </summary>
        private readonly Motherboard motherboard;

        public AxisLinear Axis { get; private set; }

        #region Commands

        public ICommand DisableTemperatureCorrection_ClickCommand { get; set; }
        public ICommand EnableTemperatureCorrection_ClickCommand { get; set; }
        public ICommand SendTemperatureCorrectionParameters_ClickCommand { get; set; }
        #endregion Commands



        /// <summary>
        /// The commands are created here, before the two-argument constructor sets Axis; they read
        /// Axis only when they execute.
        /// </summary>
        internal UserControlTemperatureCorrectionLinearAxis()
        {
            InitializeComponent();
            InitCommands();
        }
        internal UserControlTemperatureCorrectionLinearAxis(AxisLinear axis, Motherboard motherboard) : this()
        {
            Axis = axis;
            this.motherboard = motherboard;
            // Bindings in the XAML resolve against the parameter object, so its properties can be
            // bound directly.
            DataContext = axis.TemperatureCorrectionParameters;
        }



        #region InitCommands
        void InitCommands()
        {
            // The owner string prefixes the name given to each RelayCommand.
            String commandOwner = "UserControlTemperatureCorrectionLinearAxis";
            DisableTemperatureCorrection_ClickCommand = new RelayCommand(DisableTemperatureCorrection_Click, commandOwner + ".DisableTemperatureCorrection_ClickCommand");
            EnableTemperatureCorrection_ClickCommand = new RelayCommand(EnableTemperatureCorrection_Click, commandOwner + ".EnableTemperatureCorrection_Click");
            SendTemperatureCorrectionParameters_ClickCommand = new RelayCommand(SendTemperatureCorrectionParameters_Click, commandOwner + ".SendTemperatureCorrectionParameters_Click");
        }

        /// <summary>
        /// This changes only the in-memory flag; the hardware is not told until the parameters are
        /// sent.
        /// </summary>
        private void DisableTemperatureCorrection_Click()
        {
            Axis.TemperatureCorrectionParameters.Enabled = false;
        }

        private void EnableTemperatureCorrection_Click()
        {
            Axis.TemperatureCorrectionParameters.Enabled = true;
        }

        private void SendTemperatureCorrectionParameters_Click()
        {
            Utils45.OperatorLogSend(this, "SendTemperatureCorrectionParameters_Click");
            try
            {
                var temp = Axis.TemperatureCorrectionParameters;
                // Global T0/H0 and the per-axis scales and offsets are sent only when the
                // correction is enabled; when it is disabled, only the switch command below is
                // sent.
                if (temp.Enabled)
                {
                    motherboard.SendCommandMotionClimateCorrectionGlobalValues(motherboard.TemperatureCorrectionT0, motherboard.TemperatureCorrectionH0);
                    motherboard.SendCommandMotionClimateCorrectionPerAxesValues(Axis.AxisId, temp.TemperatureScale, temp.HumidityScale, temp.TemperatureOffset, temp.HumidityOffset, temp.ZeroScale);
                }
                // The switch is sent in both cases, and after the values, so enabling takes effect
                // once the values have already been transmitted.
                motherboard.SendCommandMotionClimateCorrectionSwitchOnOrOff(temp.Enabled);
            }
            catch (Exception ex)
            {
                // Exceptions from any of the three sends end here, so the remaining sends after a
                // failed one are skipped.
                Utils.HandleException(ex, false);
            }
        }
        #endregion InitCommands
    }
}
