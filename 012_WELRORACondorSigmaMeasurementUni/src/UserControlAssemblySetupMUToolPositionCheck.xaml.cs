/*
 * WPF control with two buttons. The first runs a touchdown surface search on a background task
 * with fixed parameters, marks the MU as touchdown-tested and shows a message; the second only
 * reports an error. The MU and the touchdown executor come from the two-argument constructor. The
 * parameterless one leaves them null, in which case a click fails inside the try and the exception
 * goes to Utils.HandleException.
 */
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.ComponentModel;
using System.Windows.Markup;
using WELRORA.BaseClasses;
using WELRORA.TesterInterface;
using System.Windows.Media.TextFormatting;
using System.IO.Ports;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Interaction logic for UserControlAssemblySetupMUToolPositionCheck.xaml
    /// </summary>
    public partial class UserControlAssemblySetupMUToolPositionCheck : UserControl, INotifyPropertyChanged
    {
        private MU mu;
        private ITouchdownExecution touchdownExecution;

      

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so callers usually pass no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public UserControlAssemblySetupMUToolPositionCheck()
        {
            InitializeComponent();
        }

        public UserControlAssemblySetupMUToolPositionCheck(MU mu, ITouchdownExecution touchdownExecution) : this()
        {
            this.mu = mu;
            this.touchdownExecution = touchdownExecution;
        }

        private async void btnTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnTest_Click));
            try
            {
                // Get the SensorController
                var sensorController = mu.ActiveSensorAssembly.Sensor;

                // Define the TouchdownParameters
                TouchdownParameters touchdownParameters = new TouchdownParameters
                {
                    MaxDistanceFindSurface = 15E-3,
                    LandingForce = 5,
                    LandingSpeed = 0.1E-3
                };

                // Read on the UI thread before the task starts, because a WPF element can't be
                // used from a pool thread.
                var parentWindow = Window.GetWindow(this);
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Touchdown Execution", nameof(btnTest_Click));
                    // With CancellationToken.None the search can't be cancelled from here; it uses
                    // 15E-3, 5 and 0.1E-3 for MaxDistanceFindSurface, LandingForce and
                    // LandingSpeed.
                    touchdownExecution.FindSurface(touchdownParameters, CancellationToken.None);
                    // The flag is set before the check, so the message box is shown whenever
                    // FindSurface returns without throwing.
                    mu.TouchdownFunctionalityTested = true;
                    if (mu.TouchdownFunctionalityTested)
                    {
                        Utils.MessageBoxImpl.MessageBoxShow(
                            parentWindow,
                            "TouchDown has Occured",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning,
                            MessageBoxResult.OK,
                            false);
                    }

                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // With ConfigureAwait(false), a failure from the task can reach this handler off
                // the UI thread.
                Utils.HandleException(ex);
            }
        }

        private void btnStatusCheck_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Every click ends here, so the button only logs the click and reports the
                // exception.
                throw new NotImplementedException("Disabled");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
