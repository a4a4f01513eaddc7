/*
 * A WPF setup panel that lets an operator clamp and unclamp the tool and the head rotation, step
 * the head through all six sensor positions, and select a single sensor position. The
 * three-argument constructor stores the MU, sensor controller and tester, and makes the MU the
 * DataContext so XAML bindings read MU properties. Each button handler logs the operator action
 * and then runs the hardware commands on a background task, so the UI thread stays free while the
 * hardware moves. Exceptions from these commands are passed to Utils.HandleException instead of
 * escaping the async void handlers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits.AssemblySetUp
{
    /// <summary>
    /// Interaction logic for UserControlAssemblySetupMUMotorRotation.xaml
    /// </summary>
    public partial class UserControlAssemblySetupMUMotorRotation : UserControl, INotifyPropertyChanged
    {
        #region Instance Fields

        /// <summary>
        /// Only the three-argument constructor sets this and the sensor controller; the handlers
        /// below use them without null checks.
        /// </summary>
        private MU mu;
        ISensorController sensorController;
        #endregion Instance Fields

        #region Properties

        private ITester _tester;
        /// <summary>
        /// Raises PropertyChanged only when a different reference is assigned, and the private
        /// setter means only the constructor assigns it.
        /// </summary>
        public ITester Tester
        {
            get { return _tester; }
            private set
            {
                if (_tester == value) return;
                _tester = value;
                OnPropertyChanged();
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Only loads the XAML; the three-argument constructor chains here so named elements exist
        /// before the fields are set.
        /// </summary>
        public UserControlAssemblySetupMUMotorRotation()
        {
            InitializeComponent();
        }

        public UserControlAssemblySetupMUMotorRotation(MU mu, ISensorController sensorController, ITester tester)
            : this()
        {
            this.mu = mu;
            this.sensorController = sensorController;
            this.Tester = tester;
            // Bindings in the XAML therefore resolve against the MU, not against this control.
            this.DataContext = mu;
        }

        #endregion Constructors

        #region Private Implementation

        /// <summary>
        /// Runs the clamp command on its own long-running thread, and the catch sits inside the
        /// task, so no exception reaches the async void caller.
        /// </summary>
        private async void ToolClamp(bool enabled)
        {
            await Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Clamp Tool (shear height clamp)");
                try
                {
                    mu.ClampToolUnconditionally(enabled);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                TaskScheduler.Default).ConfigureAwait(false);
        }

        private void btnToolClamp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnToolClamp_Click");
            ToolClamp(true);
        }

        private void btnToolUnclamp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnToolUnclamp_Click");
            ToolClamp(false);
        }

        private async void btnHeadRotationClamp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.GetNameOfCallingFunction();
            try
            {
                // An exception thrown inside the task is rethrown at the await and handled by the
                // catch below.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Mu Clamp ");

                    mu.SendCommandMUClampHeadRotation(true);
                    // The head sensors are re-read only after this pause, so the readings are
                    // taken at least half a second after the clamp command.
                    Thread.Sleep(TimeSpan.FromSeconds(0.5));

                    // Update internal head sensors
                    mu.UpdateReadingsOfInternalHeadSensors();
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnHeadRotationUnclamp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnHeadRotationUnclamp_Click");
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Mu Unclamp");
                    mu.SendCommandMUClampHeadRotation(false);

                    Thread.Sleep(TimeSpan.FromSeconds(0.5));

                    // Update internal head sensors
                    mu.UpdateReadingsOfInternalHeadSensors();
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnstartTestMu_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnstartTestMu_Click");
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    // These 1-based positions become the 0-based indices 0 to 5 below; with a 3 s
                    // pause after each, one run takes at least 18 s.
                    var indices = new[] { 1, 2, 3, 4, 5, 6 };

                    for (var i = 0; i < 6; i += 1)
                    {
                        Tester.SelectSensorByPosition(indices[i] - 1, true);
                        Thread.Sleep(TimeSpan.FromSeconds(3));
                    }

                }).ConfigureAwait(false);
                // Set only if all six selections finished without an exception; with
                // ConfigureAwait(false) this line may run off the UI thread.
                mu.HeadRotationChecked = true;
                
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        
        /// <summary>
        /// Rotates to the position chosen in the combo box behind a modal please-wait window,
        /// turning sensor overload protection off for the rotation.
        /// </summary>
        private void cbSelectSensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "cbSelectSensor_SelectionChanged");
            try
            {
                var comboBox = sender as ComboBox;
                var selectedIndex = comboBox.SelectedIndex;
                if (selectedIndex == -1)
                    return; //just clearing the itemssource
                if (selectedIndex == mu.PositionIndexActiveSensor)
                {
                    System.Diagnostics.Trace.WriteLine("selectedIndex equals rmu.PositionIndexActiveSensor");
                    return;
                }

                var windowModal = new WindowModalPleaseWait(Window.GetWindow(this),
                    $"Rotating to position {1 + selectedIndex}");
                windowModal.doAction(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "SelectSensorByPosition");
                    if (mu.SelectSensorWithoutRotation)
                    {
                        // In this mode the index goes as a string to a test method, and overload
                        // protection is never touched.
                        mu.TestSelectSensorWithoutRotating(selectedIndex.ToString());
                        return;
                    }
                    sensorController?.DisableSensorOverloadProtection(true);
                    try
                    {
                        mu.SelectSensorByPosition(selectedIndex);
                    }
                    finally
                    {
                        // Protection is switched back on only when the target position has an
                        // enabled assembly with a sensor; otherwise it stays off after the
                        // rotation, even if the rotation threw.
                        var sensorAssembly = mu.SensorAssemblies[selectedIndex];
                        if (sensorAssembly != null && sensorAssembly.Disabled == false && sensorAssembly.Sensor != null)
                        {
                            sensorController?.DisableSensorOverloadProtection(false);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Only records the click; no test runs.
        /// </summary>
        private void btnHeadRotationDurationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnHeadRotationDurationTest_Click");
        }

        #endregion Private Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property, so the Tester setter raises the event
        /// for "Tester".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
