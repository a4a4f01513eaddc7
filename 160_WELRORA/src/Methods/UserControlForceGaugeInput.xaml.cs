/*
 * Provides a WPF control where the operator enters a force gauge value and serial number, then
 * starts a timed loop that records force-sensor temperature readings into a measurement and closes
 * the hosting window. Static fields carry the entered value and serial number from one instance to
 * the next, and MeasurementPerformed records whether a run completed. Construction enables the
 * joysticks on a background task and uses the tester's calibration mode to choose whether the ADC
 * panel or the force panel is visible. Start disables the joysticks and runs the loop on a task;
 * Cancel sets a volatile flag that ends the loop and closes the window.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;

namespace WELRORA.Methods
{
    /// <summary>
    /// Interaction logic for UserControlForceGaugeInput.xaml
    /// </summary>
    public partial class UserControlForceGaugeInput : UserControl
    {
        /// <summary>
        /// Static, so the value entered in one dialog pre-fills the next one built by the second
        /// constructor; it is written back only when Start is clicked.
        /// </summary>
        public static double ForceGaugeValue;
        public static string ForceGaugeSerialNr;
        /// <summary>
        /// Reset to false on construction and on Cancel; set true only when the loop finishes
        /// uncancelled and a hosting window is found and closed.
        /// </summary>
        public static bool MeasurementPerformed;
        private ITester _tester;
        private IMeasurement _measurement;
        /// <summary>
        /// Sampling duration in seconds, compared against the elapsed TotalSeconds.
        /// </summary>
        private double _measurementtime;
        /// <summary>
        /// Sample indices of the first and last successful temperature readings; the measurement
        /// averages the temperature ADC over this range.
        /// </summary>
        private uint measstrindex;
        private uint measendindex;
        /// <summary>
        /// Volatile because Cancel writes it from the click handler while the sampling task reads
        /// it.
        /// </summary>
        private volatile bool _cancelled;

        public double ForceGaugeProperty
        {
            get { return _ForceGaugeProperty; }
            set { _ForceGaugeProperty = value; }
        }

        private double _ForceGaugeProperty;

        public string ForceGaugeSerialNrProperty { get { return _ForceGaugeSerialNrProperty; } set { _ForceGaugeSerialNrProperty = value; } }
        private string _ForceGaugeSerialNrProperty = "";

        public UserControlForceGaugeInput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so tbForceUnit and the stack panels
        /// exist before they are set below.
        /// </summary>
        public UserControlForceGaugeInput(ITester tester, IMeasurement measurement, double measurementtime)
            :this()
        {
            _tester = tester;
            _measurement = measurement;
            MeasurementPerformed = false;

            ForceGaugeProperty = ForceGaugeValue;
            ForceGaugeSerialNrProperty = ForceGaugeSerialNr;

            Task.Run(() => { _tester.EnableJoysticks(true, false); });

            _measurementtime = measurementtime;

            tbForceUnit.Text = UnitForcePreset.Unit;

            if (_tester.CalibrationModeActive)
            {
                stackTesterADC.Visibility = Visibility.Visible;
                stackTesterForce.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                stackTesterADC.Visibility = System.Windows.Visibility.Hidden;
                stackTesterForce.Visibility = System.Windows.Visibility.Visible;
            }
            stackSensor.DataContext = _tester.CurrentlyActiveSensorAssembly;
            groupTester.DataContext = _tester;
            // Setting the control as its own DataContext lets the bindings reach
            // ForceGaugeProperty and ForceGaugeSerialNrProperty.
            this.DataContext = this;
        }

        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Start stays disabled while sampling runs, since the window closes when sampling
                // ends; this prevents two overlapping sampling loops.
                buttonStart.IsEnabled = false;
                ForceGaugeValue = ForceGaugeProperty;
                ForceGaugeSerialNr = ForceGaugeSerialNrProperty;
               
                Task.Run(() =>
                {
                    try
                    {
                    _tester.EnableJoysticks(false, false);
                    DateTime t0 = DateTime.Now;

                    _tester.ForceGraphDataClear();
                    TimeSpan elapsedTime;
                    int nCounts = 0;
                    do
                    {
                        elapsedTime = DateTime.Now - t0;
                        // Example: 3 s elapsed of a 10 s measurement reports 30 %.
                        int percent = (int)Math.Round(100 * elapsedTime.TotalSeconds / _measurementtime);
                        Utils.ReportProgress(percent, 
                            String.Format(CultureInfo.InvariantCulture, "Wait until measurement is stable ... ({0,3} %)", percent));

                        try
                        {
                            ushort temperatureADC;
                            uint instanceOfTemperatureADC;
                            Double TemperatureInCelsius = _tester.GetTemperatureOfForceSensor(out temperatureADC, out instanceOfTemperatureADC);
                            _measurement.AddTemperatureEntry(new TemperatureEntry() { SampleIndex = instanceOfTemperatureADC, Time = DateTime.Now, TemperatureInCelsius = TemperatureInCelsius, TemperatureInADCounts = temperatureADC });
                            // nCounts only increases after a successful reading, so the start
                            // index is the first reading that did not throw.
                            if (nCounts == 0)
                            {
                                measstrindex = instanceOfTemperatureADC;
                            }
                            measendindex = instanceOfTemperatureADC;
                            nCounts++;
                        }
                        catch (BogusTemperatureMeasurementException biggie)
                        {
                            Utils.HandleExpectedException(biggie, false);
                        }

                        // Pauses about 0.1 s between readings, on top of the time each reading
                        // takes.
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.1));

                    } while (elapsedTime.TotalSeconds < _measurementtime && !_cancelled);
                    // On cancel, no averaging is done; the Cancel handler has already dealt with
                    // the window.
                    if (_cancelled)
                    {
                        return;
                    }
                    // If no reading succeeded, both indices keep their previous values, which are
                    // 0 for a new instance.
                    _measurement.SetSensorTemperatureADCWithAverageTemperatureADCFromTo(measstrindex, measendindex);
                    // _cancelled is checked again inside the callback because Cancel may be
                    // clicked after the loop ends but before this runs.
                    WpfControlExtensions.QueueInvoke(() =>
                    {
                        try
                        {
                            Window win = Window.GetWindow(this);
                            if (win != null && !_cancelled)
                            {
                                MeasurementPerformed = true;
                                win.Close();
                            } 
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }
                    );
                    }
                    catch (Exception ex)
                    {
                        // On failure, Start is enabled again so the operator can retry; the error
                        // is reported through the same queued call.
                        WpfControlExtensions.QueueInvoke(() =>
                        {
                            Utils.HandleException(ex);
                            buttonStart.IsEnabled = true;
                        });
                    }
                }
                );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is set before closing so the sampling task stops at its next check and
                // skips the averaging.
                _cancelled = true;
                Window win = Window.GetWindow(this);
                if (win != null)
                {
                    MeasurementPerformed = false;
                    win.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
