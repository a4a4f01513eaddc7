/*
 * Drives the shear-height tool clamp of one MU: clamping and unclamping, sending a clamp current
 * and an I2t current limit, opening a calibration dialog, and running an endless clamp/unclamp
 * duration test. Clamp commands and the duration test run on background tasks, while the two
 * current commands are sent synchronously on the UI thread. The duration test and the Unloaded
 * handler share the CancellationTokenSource property. Starting a test stores a new source there,
 * Stop and unloading cancel it, and the test clears it only if it still holds its own source. The
 * sensor controller and Z-move provider are used here only to build the calibration control.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits {
    /// <summary>
    /// Interaction logic for UserControlShearHeightClamp.xaml
    /// </summary>
    public partial class UserControlShearHeightClamp : UserControl, INotifyPropertyChanged
    {
        private readonly MU mu;
        private readonly ISensorController sensorController;
        private readonly IMoveZWithTDDetection moveZWithTDDetection;

        /// <summary>
        /// Read only when the set-current button is clicked; as a plain auto-property, assigning it
        /// from code raises no PropertyChanged.
        /// </summary>
        public double ClampCurrentSetPoint { get; set; } = 0; // Starting value

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The CancellationTokenSource for terminating a previosly started calibration by the user.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get => _cancellationTokenSource;
            set
            {
                if (_cancellationTokenSource != value)
                {
                    _cancellationTokenSource = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Limit sent by the I2t button; like ClampCurrentSetPoint, it raises no change
        /// notification.
        /// </summary>
        public double MaxI2tClampCurrentSetPoint { get; set; } = 2.14; // Starting value


        public UserControlShearHeightClamp()
        {
            InitializeComponent();
        }

        public UserControlShearHeightClamp(MU mu, ISensorController sensorController, IMoveZWithTDDetection moveZWithTDDetection)
            : this()
        {
            this.mu = mu;
            this.sensorController = sensorController;
            this.moveZWithTDDetection = moveZWithTDDetection;

            this.DataContext = mu;

            // Leaving the visual tree stops a running duration test. Cancel wakes its waits so the
            // loop ends right after its next unclamp, and the property is cleared.
            this.Unloaded += (s, e) =>
            {
                try
                {
                    CancellationTokenSource?.Cancel();
                    CancellationTokenSource = null;
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };
        }


        #region Асинхронный property notification

        //                     ------------- PropertyChanged  ----------

        /// <summary>
        /// Implementation of property notification , to be used with asynchronous property updates.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion Асинхронный property notification

        /// <summary>
        /// Runs one clamp or unclamp command on a long-running task. Exceptions from the MU call
        /// are handled inside the task itself, so the click handlers that call this return at once.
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
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
        }
        private void btnToolClamp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            ToolClamp(true);
        }

        private void btnToolUnclamp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            ToolClamp(false);
        }

        /// <summary>
        /// Sent synchronously on the UI thread, unlike the clamp commands, so the window waits
        /// until the MU call returns.
        /// </summary>
        private void btnSetClampCurrent_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.SendCommandMUSetShearHeightClampCurrent(this.ClampCurrentSetPoint);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Same synchronous pattern, sending the I2t motor current limit.
        /// </summary>
        private void btnSetMaxI2tClampCurrent_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                mu.SendCommandMUSetI2tShearHeightClampMotorCurrentLimit(this.MaxI2tClampCurrentSetPoint);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Opens a resizable modal window owned by the window that holds this control; ShowDialog
        /// blocks here until it closes.
        /// </summary>
        private void btnCalibrateClampCurrent_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var control = new UserControlShearHeightClampCurrentCalibration(this.mu, sensorController, moveZWithTDDetection);
                var window = Utils.GetSimpleWindowClose("Calibrate shearheight clamp current", control, Window.GetWindow(this), isResizable: true);
                window.ShowDialog();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        private async void btnStartDurationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            // A fresh source for each run, exposed through the property so Stop and Unloaded can
            // cancel it; the local copy keeps this run's token even if the property is replaced
            // later.
            var cancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource = cancellationTokenSource;
            var cancellationToken = cancellationTokenSource.Token;

            try
            {
                double clampTime = 2.5;   // In seconds
                double unClampTime = 8;   // In seconds

                int counter = 0;
                var stopwatch = new System.Diagnostics.Stopwatch();

                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this);
                    // Each cycle clamps, holds up to 2.5 s, unclamps and rests up to 8 s. A clamp
                    // call lasting over one second is traced; for example, 1.26 s logs "Clamping
                    // took 1.3 [s]". The {++counter,4} format right-aligns the count in four
                    // characters.
                    do
                    {
                        Utils.ReportProgress($"Clamping for the {++counter,4}th time");
                        stopwatch.Restart();
                        mu.ClampToolUnconditionally(true);
                        stopwatch.Stop();
                        if (stopwatch.Elapsed > TimeSpan.FromSeconds(1))
                            System.Diagnostics.Trace.WriteLine("Clamping took " + stopwatch.Elapsed.TotalSeconds.ToString("F1", CultureInfo.InvariantCulture) + " [s]");

                        // WaitOne on the token's handle returns early once cancellation is
                        // requested. After Stop during the hold, the tool is still unclamped and
                        // the second wait returns at once, so the loop ends with the tool
                        // released.
                        cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(clampTime));
                        mu.ClampToolUnconditionally(false);
                        cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(unClampTime));
                    } while (!cancellationToken.IsCancellationRequested);

                }, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
            finally
            {
                // Clears the property only if no newer run has replaced it, then disposes this
                // run's source. Because of ConfigureAwait(false), this block may run on a pool
                // thread.
                if (CancellationTokenSource == cancellationTokenSource)
                    CancellationTokenSource = null;
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Cancels only the source currently stored in the property; the loop finishes its current
        /// MU call and its unclamp before it ends.
        /// </summary>
        private void btnStopDurationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            CancellationTokenSource?.Cancel();
        }
    }
}
