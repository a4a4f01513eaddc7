/*
 * A WPF panel for the touchdown sensor and tool protection. Buttons send the entered force limits
 * and the enable or disable commands to the MU, null the sensor, and open a calibration dialog.
 * The constructor places the UI element of each MU maintenance task in a panel, and Edit, Execute
 * and Save act on the task bound to the clicked button. Execute and the test pin action share the
 * CancellationTokenSource property, which the Cancel button triggers; each action clears the
 * property when it ends, but only if the property still holds its own source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using IMaintenanceTask = WELRORA.BaseClasses.IMaintenanceTask;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public partial class UserControlTouchdownSensor : UserControlNotifyPropertyChanged
    {
        #region Instance Fields

        /// <summary>
        /// These three are set only by the public constructor; the protected one leaves them null.
        /// </summary>
        private readonly MU mu;
        private readonly ISensorController sensorController;
        private readonly IMoveZWithTDDetection moveZWithTDDetection;

        private CancellationTokenSource _cancellationTokenSource;

        #endregion Instance Fields
        /// <summary>
        /// Plain auto properties with no change notification; each value is read only when its Set
        /// button is clicked, and is 0 if nothing was ever entered.
        /// </summary>
        public double ForceLimitTD { get; set; }

        public double ForceLimitTP { get; set; }

        /// <summary>
        /// Holds the source of the cancellable action that is running, or null. Starting a second
        /// action replaces it, so Cancel reaches only the newest action.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get => _cancellationTokenSource;
            set
            {
                if (_cancellationTokenSource == value) return;
                _cancellationTokenSource = value;
                OnPropertyChanged();
            }
        }

        #region Constructors

        /// <summary>
        /// Only loads the XAML; the public constructor chains here before assigning its fields.
        /// </summary>
        protected UserControlTouchdownSensor()
        {
            InitializeComponent();
        }

        public UserControlTouchdownSensor(MU mu, ISensorController sensorController, IMoveZWithTDDetection moveZWithTDDetection)
            : this()
        {
            this.mu = mu;
            DataContext = mu;
            this.sensorController = sensorController;
            this.moveZWithTDDetection = moveZWithTDDetection;

            try
            {
                // The whole loop is inside one try, so an exception from one task stops the tasks
                // after it from being added; tasks whose element is null add nothing.
                foreach (var maintenanceTask in this.mu.GetMaintenanceTasks())
                {
                    var element = maintenanceTask.GetUIElement();
                    if (element != null)
                    {
                        placeHolderUserControlMaintenanceTouchdownSensor.Children.Add(element);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
        }

        #endregion Constructors

        #region Private Implementation 

        /// <summary>
        /// Called through the token registration in btnExecute_Click, so it runs on the thread that
        /// calls Cancel. Catching here keeps an abort failure from coming back out of the Cancel
        /// call in btnCancel_Click.
        /// </summary>
        private void Abort()
        {
            Utils45.LogStartBackgroundTask();
            try
            {
                moveZWithTDDetection.Abort(false);
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
        }

        private void btnGetTouchdownSensorRange_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnGetTouchdownSensorRange_Click");
            try
            {
                mu.SendCommandMUSendEventOnce(WELRORA.MeasurementUnitInterface.eventGroupMU.TouchdownSensorRange);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnSetForceLimitTD_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSetForceLimitTD_Click");
            try
            {
                // Sends the current ForceLimitTD value unchanged; no range check is done here.
                mu.SendCommandMUSetTouchdownDetectionLimit(ForceLimitTD);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnEnableTD_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnEnableTD_Click");
            try
            {
                mu.EnableTouchdownDetection(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnDisableTD_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnDisableTD_Click");
            try
            {
                mu.EnableTouchdownDetection(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        
        private void btnSetForceLimitTP_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSetForceLimitTP_Click");
            try
            {
                mu.SendCommandMUSetToolProtectUpperLimit(ForceLimitTP);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnEnableTP_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnEnableTP_Click");
            try
            {
                mu.SendCommandMUEnableToolProtect(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnDisableTP_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnDisableTP_Click");
            try
            {
                mu.SendCommandMUEnableToolProtect(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnNullTDSensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnNullTDSensor_Click");
            try
            {
                mu.SendCommandMUNullTouchdownSensor();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnCalibrateTDSensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnCalibrateTDSensor_Click");
            try
            {
                // ShowDialog blocks until the window closes, so the calibration control is
                // disposed only after the user is finished with it.
                var ucCalibrateTouchdowSensor = new UserControlCalibrateTouchdownSensor(mu);
                var simpleWindowModal = Utils.GetSimpleWindowClose(
                    "Calibrate touchdown sensor",
                    ucCalibrateTouchdowSensor,
                    Window.GetWindow(this),
                    true);
                simpleWindowModal.ShowDialog();
                Utils.SafeDispose(ucCalibrateTouchdowSensor as IDisposable);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnEdit_Click");
            try
            {
                // The clicked button's DataContext is the task it belongs to; any other
                // DataContext makes the next statement throw, and the catch below handles it.
                var iMaintenanceTask = ((Button) sender).DataContext as IMaintenanceTask;
                var simpleWindowModal = Utils.GetSimpleWindowClose(
                    iMaintenanceTask.Description,
                    iMaintenanceTask.GetUIElement(),
                    Window.GetWindow(this),
                    true);
                simpleWindowModal.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnExecute_Click));

            // Each run gets its own source; registering Abort means Cancel also tells the Z motion
            // to abort, not only sets the token.
            var cts = new CancellationTokenSource();
            CancellationTokenSource = cts;
            cts.Token.Register(() => Abort());

            try
            {
                var dc = ((Button)sender).DataContext;
                var maintenanceTask = dc as IMaintenanceTask;
                
                // Passing the token to Task.Run only keeps the work from starting if cancellation
                // came first; after it starts, cancellation works through the token passed to
                // PerformAction and Execute and through the Abort registration.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    moveZWithTDDetection.PerformAction(() =>
                    {
                        maintenanceTask.Execute(sensorController, 
                                                moveZWithTDDetection,
                                                cts.Token);
                    }, cts.Token);
                }, cts.Token).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
            finally
            {
                // After ConfigureAwait(true), this block runs on the UI thread, so the property
                // change is raised there.
                if (CancellationTokenSource == cts) CancellationTokenSource = null;
                cts.Dispose();
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSave_Click");
            try
            {
                var dc = ((Button)sender).DataContext;
                var maintenanceTask = dc as IMaintenanceTask;

                // Save runs on the thread pool with no cancellation; ConfigureAwait(false) is
                // harmless because nothing follows the await.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    maintenanceTask.Save();
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        private async void btnManipulateTestPinTouchdownSensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnManipulateTestPinTouchdownSensor_Click");

            // Abort is not registered here, so Cancel stops this action only where
            // ManipulateTestPinTouchdownSensor checks the token.
            var cts = new CancellationTokenSource();
            CancellationTokenSource = cts;

            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    mu.ManipulateTestPinTouchdownSensor(cts.Token);
                }, cts.Token).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                // The comparison keeps a run from clearing a newer action's source;
                // ConfigureAwait(true) puts this on the UI thread.
                if (CancellationTokenSource == cts) CancellationTokenSource = null;
                cts.Dispose();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnCancel_Click");

            // The property is null when no action is running, so a click does nothing then.
            CancellationTokenSource?.Cancel();
        } 
        #endregion Private Implementation 
    }
}
