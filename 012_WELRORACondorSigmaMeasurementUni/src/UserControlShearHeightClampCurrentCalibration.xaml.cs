/*
 * Calibrates the shear-height clamp current of the active sensor's touchdown sensor and shows a
 * live touchdown force. The run button starts AutomaticallyCalibrateClampCurrent on a background
 * task. That method lands on the surface, clamps at the trial current and reads the touchdown AD
 * count, then moves back up and reads again, raising the current until the two readings agree. The
 * abort button sets a shared flag that the loop checks between steps. The store button copies the
 * suggested ClampCurrent into the sensor, sends it to the unit and persists the assembly. The
 * displayed force is rebuilt from mu's TouchdownSensorADCount changes, using f1 and ADCount0Load.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
namespace WELRORA.CondorSigmaMeasurementUnits
{
    public partial class UserControlShearHeightClampCurrentCalibration : Wpf.ControlLibrary.UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Optional; it is used only to disable tool protection, and only when not null.
        /// </summary>
        private readonly ISensorController sensorController;
        public MU mu { get; set; }
        public ShearheightClampCurrentCalibrationProcessParameters Parameters { get; set; }
        public double LandingSpeed { get; set; }
        public double MaxDistanceFindSurface { get; set; }
        private readonly IMoveZWithTDDetection moveZWithTDDetection;
        private readonly CondorSigma.ISensorAssembly sensorAssembly;
        private readonly CondorSigma.ISensor sensor;
        private readonly CondorSigma.IHasTDSensor sensorWithTDSensor;
        /// <summary>
        /// Scale from AD counts to force, taken from the third output of
        /// GetCalibrationDataTouchdownSensor; it is 0 when there is no touchdown sensor, so the
        /// displayed force then stays 0.
        /// </summary>
        private double f1;

        #region Properties for wfpgui

        /// <summary>
        /// Held in amperes: every message prints 1000 * ClampCurrent as [mA], so 0.25 shows as "250
        /// [mA]".
        /// </summary>
        private double _clampCurrent = 0;
        public double ClampCurrent
        {
            get { return _clampCurrent; }
            set
            {
                // The equality check keeps PropertyChanged from firing when the value is set to
                // what it already is.
                if (_clampCurrent != value)
                {
                    _clampCurrent = value;
                    OnPropertyChanged("ClampCurrent");
                }
            }
        }

        private double _landingForce;
        public double LandingForce
        {
            get { return _landingForce; }
            set
            {
                if (_landingForce != value)
                {
                    _landingForce = value;
                    OnPropertyChanged("LandingForce");
                }
            }
        }

        private double _touchdownSensorForce = 0;
        public double TouchdownSensorForce { 
            get { return _touchdownSensorForce; }
            set
            {
                if (_touchdownSensorForce != value)
                {
                    _touchdownSensorForce = value;
                    OnPropertyChanged("TouchdownSensorForce");
                }
            }
        }

        private double _adCount0Load = 0;
        public double ADCount0Load
        {
            get { return _adCount0Load; }
            set
            {
                if (_adCount0Load != value)
                {
                    _adCount0Load = value;
                    //Notify any listeners
                    OnPropertyChanged("ADCount0Load");
                    // The force is not recomputed here; the extra notification only makes bindings
                    // re-read the stored value until the next TouchdownSensorADCount change
                    // recomputes it with the new zero.
                    OnPropertyChanged("TouchdownSensorForce");
                }
            }
        }
        #endregion

        /// <summary>
        /// Only builds the XAML; the injected dependencies stay null and Parameters stays unset.
        /// </summary>
        public UserControlShearHeightClampCurrentCalibration()
        {
            InitializeComponent();
        }

        public UserControlShearHeightClampCurrentCalibration(MU mu, 
            ISensorController sensorController,
            IMoveZWithTDDetection moveZWithTDDetection)
            : this()
        {
            this.mu = mu;
            this.sensorController = sensorController;
            this.moveZWithTDDetection = moveZWithTDDetection;
            // With no active assembly or no sensor, Parameters stays null and ClampCurrent keeps
            // 0.
            sensorAssembly = mu.ActiveSensorAssembly;
            if (sensorAssembly != null)
            {
                sensor = sensorAssembly.Sensor;
                sensorWithTDSensor = sensor as CondorSigma.IHasTDSensor;
                if (sensor != null)
                {
                    // The calibration limits are chosen from the sensor's MaxValue.
                    Parameters = ShearheightClampCurrentCalibrationProcessParameters.GetParameters(sensor.MaxValue);
                    if (sensorWithTDSensor != null)
                    {
                        ClampCurrent = sensorWithTDSensor.ShearHeightClampCurrent;
                    }
                }
            }
            // f1 is read once here, so later changes to the sensor's touchdown calibration data
            // are not reflected in the displayed force.
            GetTouchdownCalibrationParameters(out f1);
            // These fixed values are used for every landing and for every return move to the start
            // position.
            LandingSpeed = 0.0005;
            MaxDistanceFindSurface = 0.002;
            // Each group box is bound to its own source, so sensor and parameter fields bind
            // directly to those objects rather than to this control.
            DataContext = this;
            gbSensor.DataContext = sensor;
            gbParameters.DataContext = Parameters;
            gbMeasurementUnit.DataContext = this.mu;
            containerRealisedTouchdownLimit.DataContext = mu;
            gbCalibratedTouchdownSensorForce.DataContext = this;
            // Subscribing on Loaded and unsubscribing on Unloaded ties the handler's lifetime to
            // the control being shown.
            Loaded += (s, e) =>
            {
                mu.PropertyChanged += mu_PropertyChanged;
            };
            Unloaded += (s, e) =>
            {
                mu.PropertyChanged -= mu_PropertyChanged;
            };
        }

        /// <summary>
        /// Computes force as f1 times the count above the unloaded zero. For example, f1 = 0.01,
        /// count 1200 and ADCount0Load 1000 give 2.0. The subtraction is done in double, so a count
        /// of 900 gives -1.0 rather than wrapping.
        /// </summary>
        void mu_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TouchdownSensorADCount")
            {
                try
                {
                    ushort touchdownSensorAdCount = mu.TouchdownSensorADCount;
                    TouchdownSensorForce = f1 * (touchdownSensorAdCount - ADCount0Load);
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Runs on a background thread and re-reads the assembly and sensor from mu at call time.
        /// It does nothing when either is missing. It throws when the sensor has no touchdown
        /// sensor. The abort flag is reset first, so an abort pressed before the run does not stop
        /// it.
        /// </summary>
        private void AutomaticallyCalibrateClampCurrent(CancellationToken cancellationToken)
        {
            abortCurrentBackgroundOperation = false;
            const string prefix = "MU: Calibrate clamp current: ";
            TimeSpan sleepBeforeRequestingSensorOutput = TimeSpan.FromSeconds(0.5);
            var sensorAssembly = mu.ActiveSensorAssembly;
            if (sensorAssembly != null)
            {
                var sensor = sensorAssembly.Sensor;
                if (sensor != null)
                {
                    Utils.ReportProgress(prefix + String.Format("Calibrating touchdown sensor of sensor '{0}'", sensor.Name));
                    // Example: a fraction of 0.1 on a sensor with MaxValue 50 lands with force 5.
                    LandingForce = Parameters.TouchdownForceLimitAsFractionOfMaxValue * sensor.MaxValue;
                    var cleSensor = sensorAssembly.Sensor;
                    var cleSensorWithTDSensor = cleSensor as CondorSigma.IHasTDSensor;
                    if (cleSensorWithTDSensor == null)
                    {
                        throw new MeasurementUnitException(String.Format("The sensor named '{0}' does not seem to have a touchdown sensor. Calibrating this sensor's clamp current makes no sense", sensor.Name),
                            ApplicationErrors.NoTouchdownSensor);
                    }

                    // The zero-load reference is taken unclamped, before any movement.
                    mu.ClampTool(false);
                    ADCount0Load = mu.UpdateTouchdownSensorADCount();

                    // The start position is recorded after the reset and is the target of every
                    // move up and of the final restore.
                    moveZWithTDDetection.ResetRelativePositions();
                    var startPos = moveZWithTDDetection.GetZPosition();
                    moveZWithTDDetection.PerformAction(() =>
                    {
                        try
                        {
                            if (abortCurrentBackgroundOperation)
                            {
                                throw new AbortedException();
                            }
                            if (sensorController != null)
                            {
                                // Tool protection stays off for the whole loop and is turned back
                                // on in the finally block.
                                sensorController.DisableToolProtection();
                            }
                            mu.SendCommandMUNullTouchdownSensor();
                            // Each run starts from the configured initial current, not from the
                            // sensor's stored value.
                            ClampCurrent = Parameters.InitialClampCurrent;

                            var stepCounter = 0;
                            do
                            {
                                Utils.ReportProgress(prefix + String.Format(CultureInfo.InvariantCulture, "Calibration step {0}:  move down clamped with {1:F0} [mA]", ++stepCounter, 1000 * ClampCurrent));
                                if (abortCurrentBackgroundOperation)
                                {
                                    throw new AbortedException();
                                }
                                cancellationToken.ThrowIfCancellationRequested();
                                // Each step first lands unclamped with LandingForce, so the
                                // touchdown sensor carries the outside force before clamping.
                                this.moveZWithTDDetection.MoveToSurfaceWithTDDetection(LandingForce,
                                    LandingSpeed, MaxDistanceFindSurface, cancellationToken);
                                cancellationToken.ThrowIfCancellationRequested();
                                if (abortCurrentBackgroundOperation)
                                {
                                    throw new AbortedException();
                                }
                                // The trial current is sent before clamping, so the clamp uses it.
                                mu.SendCommandMUSetShearHeightClampCurrent(ClampCurrent);
                                mu.ClampTool(true);
                                // Because the token passed in is never signalled, WaitOne waits
                                // the full 0.5 s for the output to settle.
                                cancellationToken.WaitHandle.WaitOne(sleepBeforeRequestingSensorOutput);
                                cancellationToken.ThrowIfCancellationRequested();
                                ushort tdSensAdCountWithOutsideForce = (ushort)mu.UpdateTouchdownSensorADCount();

                                if (abortCurrentBackgroundOperation)
                                {
                                    throw new AbortedException();
                                }
                                Utils.ReportProgress(prefix + "Moving up to release touchdown force");
                                cancellationToken.ThrowIfCancellationRequested();
                                // Moving back to the start removes the outside force while the
                                // tool is still clamped. If the clamp holds, the second reading
                                // matches the first.
                                moveZWithTDDetection.MoveZ(startPos, LandingSpeed);
                                cancellationToken.WaitHandle.WaitOne(sleepBeforeRequestingSensorOutput);
                                cancellationToken.ThrowIfCancellationRequested();
                                ushort tdSensAdCountWithoutOutsideForce = (ushort)mu.UpdateTouchdownSensorADCount();
                                mu.ClampTool(false);
                                // Example: 1510 under load and 1500 after release give 10; Abs
                                // makes the order irrelevant.
                                int diffAdCount = Math.Abs(tdSensAdCountWithOutsideForce - tdSensAdCountWithoutOutsideForce);
                                ShowProgress(prefix + String.Format(CultureInfo.InvariantCulture, "Clamp current {0,4:F0} [mA] touchdown sensor output difference = {1,4} [AD Counts]", 1000 * ClampCurrent, diffAdCount));
                                // On success a safety margin is added but capped. For example,
                                // 0.30 plus a margin of 0.05 gives 0.35, or 0.40 if
                                // MaxClampCurrent is 0.40. The suggestion stays only in
                                // ClampCurrent until stored.
                                if (diffAdCount <= Parameters.MaxDifferenceTouchdownSensorOutput)
                                {
                                    ClampCurrent = Math.Min(Parameters.MaxClampCurrent, ClampCurrent + Parameters.CurrentSafetyMargin);
                                    ShowProgress(string.Format(CultureInfo.InvariantCulture, "Ready. Suggesting {0:F0} [mA]. Do not forget to store it.", 1000 * ClampCurrent));
                                    break;
                                }
                                // The step is capped at the maximum, so one trial always runs at
                                // exactly MaxClampCurrent before failing. For example, with
                                // maximum 0.40 and step 0.10, 0.35 goes to 0.40, and a further
                                // miss throws.
                                if (ClampCurrent < Parameters.MaxClampCurrent)
                                {
                                    ClampCurrent = Math.Min(Parameters.MaxClampCurrent, ClampCurrent + Parameters.CurrentStep);
                                }
                                else
                                {
                                    string errorMessage = String.Format(CultureInfo.InvariantCulture, "Max clamp current exceeded ({0} [mA]) and TD sensor still differs {1} [AD Counts]", 1000 * Parameters.MaxClampCurrent, diffAdCount);
                                    ShowProgress(errorMessage);
                                    throw new MeasurementUnitException(errorMessage, ApplicationErrors.ClampCurrentCalibrationError);
                                }
                                cancellationToken.ThrowIfCancellationRequested();
                            } while (!abortCurrentBackgroundOperation);
                            if (abortCurrentBackgroundOperation)
                            {
                                ShowProgress("Clamp current calibration stopped prematurely because of abort request");
                            }
                        }
                        finally
                        {
                            // Restores the machine whether the loop succeeded, failed or was
                            // aborted. A failing return move is logged and not rethrown, so
                            // unclamping, the current reset and tool protection still run.
                            Utils.ReportProgress(prefix + "Restore position, clamping and current");
                            mu.EnableTouchdownDetection(false);
                            try
                            {
                                moveZWithTDDetection.MoveZ(startPos, LandingSpeed);
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex);
                            }
                            mu.ClampTool(false);
                            // The unit gets the sensor's stored current back, not the suggestion;
                            // the suggestion reaches the unit only through the store button.
                            mu.SendCommandMUSetShearHeightClampCurrent(cleSensorWithTDSensor.ShearHeightClampCurrent);
                            mu.EnableToolprotection(true);
                        }
                    }, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Called from the background thread, so the list update is queued to the UI rather than
        /// done directly.
        /// </summary>
        private void ShowProgress(string text)
        {
            Utils.ReportProgress(text);
            WpfControlExtensions.QueueInvoke(new Action(() =>
            {
                try
                {
                    lbProgress.Items.Add(text);
                    Utils.ScrollDown(scrollViewer);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }));
        }

        /// <summary>
        /// Only the third calibration value is kept; returns false with f1 = 0 when there is no
        /// assembly or touchdown sensor.
        /// </summary>
        private bool GetTouchdownCalibrationParameters(out double f1)
        {
            CondorSigma.ISensorAssembly sensorAssembly = mu.ActiveSensorAssembly;
            if(sensorAssembly != null)
            {
                CondorSigma.IHasTDSensor sensorWithTD = sensorAssembly.Sensor as CondorSigma.IHasTDSensor;
                if(sensorWithTD != null)
                {
                    double d0, d1, d2;
                    sensorWithTD.GetCalibrationDataTouchdownSensor(out d0, out d1, out f1, out d2);
                    return true;
                }
            }
            f1 = 0;
            return false;
        }

        /// <summary>
        /// The run uses CancellationToken.None, so only the abort flag can stop it; any exception,
        /// including an abort, is logged by HandleException rather than escaping the async void
        /// handler.
        /// </summary>
        private async void btnRunCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // The log is cleared before the run so it shows only this run's steps.
            lbProgress.Items.Clear();
            var cancellationToken = CancellationToken.None;
            await Task.Run(() => {
                Utils45.LogStartBackgroundTask(this, "Automatically calibrate clamp current");
                try
                {
                    AutomaticallyCalibrateClampCurrent(cancellationToken);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Persists only when the assembly implements ISelfStorable, otherwise it does nothing;
        /// storing runs behind a modal wait window, and failures are logged.
        /// </summary>
        private void StoreCurrentSensorAssembly()
        {
            SigmaInterfaces.ISelfStorable selfStorableSensorAssembly = sensorAssembly as SigmaInterfaces.ISelfStorable;
            if (selfStorableSensorAssembly != null)
            {
                Utils.ReportProgress(String.Format(CultureInfo.InvariantCulture, "Store the newly calibrated clamp current ({0:F0} [mA])", 1000 * ClampCurrent));
                WindowModalPleaseWait fWait = new WindowModalPleaseWait(Window.GetWindow(this), "Storing sensor assembly with serial number " + sensorAssembly.Sensor?.SerialNumber);
                fWait.doAction(() =>
                {
                    try
                    {
                        selfStorableSensorAssembly.Store();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing without a touchdown sensor or an assembly. The current is written to the
        /// sensor object before Store, so the persisted assembly contains it and
        /// ClampCalibrationRequired is saved as false.
        /// </summary>
        private void btnStoreResultsCalibrationRun_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            if (sensorWithTDSensor == null || sensorAssembly == null)
            {
                return;
            }
            sensorWithTDSensor.ShearHeightClampCurrent = ClampCurrent;
            mu.SendCommandMUSetShearHeightClampCurrent(ClampCurrent);
            sensorAssembly.ClampCalibrationRequired = false;
            StoreCurrentSensorAssembly();
        }

        /// <summary>
        /// Written from the UI thread and polled by the background loop; each run resets it to
        /// false at the start.
        /// </summary>
        bool abortCurrentBackgroundOperation = false;
        private void btnAbortCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            abortCurrentBackgroundOperation = true;
        }
    }
}
