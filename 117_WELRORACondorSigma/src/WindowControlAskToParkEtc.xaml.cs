/*
 * Asks the operator whether to rotate the sensor back and whether to park the measurement unit.
 * The two choices are stored straight in the application settings and saved as soon as one
 * changes. The constructor records which options apply and logs the texts that are shown; OK
 * closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class WindowAskToParkEtc : Window
    {
        public string ExplanatoryTextParking { get; private set; }
        public bool MuIsInSpreadPosition { get; private set; }

        /// <summary>
        /// Setting and saving happen only when the value really changes, so rebinding the same
        /// value does not write the settings file.
        /// </summary>
        public bool SensorShouldBeRotatedBack
        {
            get => Properties.Settings.Default.SensorShouldBeRotatedBack;
            set
            {
                if (Properties.Settings.Default.SensorShouldBeRotatedBack != value)
                {
                    Properties.Settings.Default.SensorShouldBeRotatedBack = value;
                    Properties.Settings.Default.Save();
                }
            }
        }

        public bool ParkingMakesSense { get; private set; }
        public bool SigmaShouldBeParked
        {
            get => Properties.Settings.Default.SigmaShouldBeParked;
            set
            {
                if (Properties.Settings.Default.SigmaShouldBeParked != value)
                {
                    Properties.Settings.Default.SigmaShouldBeParked = value;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Private: callers must use the two-argument constructor. DataContext is the window
        /// itself, so the XAML binds to these properties.
        /// </summary>
        private WindowAskToParkEtc()
        {
            InitializeComponent();
            DataContext = this;
        }

        public WindowAskToParkEtc(bool muIsInSpreadPosition, bool parkingMakesSense) : this() // Default values need to be evaluated last! See http://msdn.microsoft.com/en-US/library/tydf6dzb.aspx
        {
            MuIsInSpreadPosition = muIsInSpreadPosition;
            ParkingMakesSense = parkingMakesSense;

            // The explanation text is two resource strings joined by a line break.
            ExplanatoryTextParking = WELRORA.CondorSigma.Resources.Park_measurement_unit + System.Environment.NewLine + WELRORA.CondorSigma.Resources.Explanation_why_park;

            //Log the texts //Not Confident Otherwise
            if (muIsInSpreadPosition)
                Utils.OperatorLogReceive(cbRotateSensorBack.Content as string);
            // Only the texts for options that apply in this situation are written to the operator
            // log.
            if (parkingMakesSense)
                Utils.OperatorLogReceive(ExplanatoryTextParking);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // When the window was opened with ShowDialog, setting DialogResult closes it and
            // returns true to the caller.
            DialogResult = true;
        }
    }
}
