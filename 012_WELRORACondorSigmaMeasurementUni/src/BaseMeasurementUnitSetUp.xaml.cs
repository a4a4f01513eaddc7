/*
 * Hosts the assembly-setup screen for one measurement unit. It builds that unit's setup task list,
 * places each task's view in a panel, and wires the operator buttons. On Loaded it subscribes to
 * the unit's property changes, initializes every task on a background thread, and starts a 0.75
 * second timer that polls the internal head sensors while the unit's continuous-update flag is
 * set. Unloaded reverses this: it unsubscribes, clears the flag and disposes the timer. The
 * serial-number flag is recomputed whenever the unit reports a SerialNumber change. A multi-value
 * converter at the end folds a machine-busy flag and an opto-blocked flag into one bool.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.BaseClasses;
using WELRORA.CondorSigmaMeasurementUnits.AssemblySetUp;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MeasurementUnitInterface;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Interaction logic for BaseMeasurementUnitSetUp.xaml
    /// </summary>
    public partial class UserControlAssemblySetupMU : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Built once in the constructor, then read both by the background initialization in Loaded
        /// and by the automatic-actions handler.
        /// </summary>
        List<IProductionTask> _assemblysetupMU;

        MU _mu;

        bool _serialNumberMUOk = false;
        /// <summary>
        /// Created lazily in Loaded, then disposed and nulled in Unloaded, so a later Loaded
        /// creates a fresh timer.
        /// </summary>
        System.Threading.Timer updateTimer;
        ITouchdownExecution touchdownExecution;

        ITester tester;

        /// <summary>
        /// Static, so it is shared by every instance of this control: a poll running in one
        /// instance makes ticks in all the others skip. It also stops overlapping ticks, since
        /// timer callbacks run on pool threads and a read can take longer than the 0.75 s period.
        /// </summary>
        static private bool updateInProgress = false;

        ISensorController sensorController;

        /// <summary>
        /// Unlike Mu and SerialNumberMUOk, the setter raises no change notification, so a replaced
        /// list does not refresh bindings.
        /// </summary>
        public List<IProductionTask> AssemblySetUpMU
        {
            get
            {
                return _assemblysetupMU;
            }

            set
            {
                if (_assemblysetupMU != value)
                {
                    _assemblysetupMU = value;
                }
            }
        }


        public MU Mu
        {
            get
            {
                return _mu;
            }

            set
            {
                if (_mu != value)
                {
                    _mu = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SerialNumberMUOk
        {
            get
            {
                return _serialNumberMUOk;
            }

            set
            {
                if (_serialNumberMUOk != value)
                {
                    _serialNumberMUOk = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only loads the XAML; the full constructor chains to this one, so named elements such as
        /// placeHolderAssemblySetupMU exist before they are used.
        /// </summary>
        public UserControlAssemblySetupMU()
        {
            InitializeComponent();
        }

        public UserControlAssemblySetupMU(MU mu, ITouchdownExecution touchdownExecution, ISensorController sensorController, ITester tester, IBusyIndicator busyIndicator):this()
        {
            this.Mu=mu;
            this.sensorController = sensorController;
            // The data context is the unit itself, not this control, so XAML bindings without an
            // explicit source resolve against MU properties.
            DataContext = mu;
            this.touchdownExecution = touchdownExecution ;
            this.tester = tester;
            AssemblySetUpMU = BaseMeasurementUnitSetUp.GetInitialSetup(mu, touchdownExecution, sensorController, tester);
            // Worked example for the length of 8: "12345678" gives true, while "1234567" (too
            // short) and "1234567A" (non-digit) give false.
            SerialNumberMUOk = SerialNumberIsOk(Mu.SerialNumber, 8);

            // Clearing first ensures the panel shows only the views of this task list, in list
            // order.
            placeHolderAssemblySetupMU.Children.Clear();


            foreach (var assemblySetup in AssemblySetUpMU)
            {
                var ie=assemblySetup.GetUIElement(busyIndicator);

                placeHolderAssemblySetupMU.Children.Add(ie);
            }

            // Loaded can fire more than once for the same control, so the handler is removed
            // before it is added to keep exactly one subscription.
            Loaded += (s, e) =>
            {
                try
                {
                    mu.PropertyChanged -= Mu_PropertyChanged;
                    mu.PropertyChanged += Mu_PropertyChanged;

                    // This task is not awaited, so initialization runs alongside the timer setup
                    // below; one failing task is logged and the rest still initialize.
                    Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask("Initialize assembly setups");


                        foreach (var assemblySetup in AssemblySetUpMU)
                        {
                            try
                            {
                                assemblySetup.Initialize();
                            }
                            
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex, false);
                            }
                        }
                    });
                    // An existing timer is reused; the Change call below restarts it in either
                    // case.
                    if (updateTimer == null)
                    {
                        updateTimer = new Timer((o) =>
                        {
                            // A tick does nothing while polling is switched off or another poll is
                            // still running.
                            if (mu.ContinuouslyUpdateSensorOutputs == true && updateInProgress == false)
                            {
                                updateInProgress = true;
                                try
                                {
                                    mu.UpdateReadingsOfInternalHeadSensors();
                                }
                                catch (ApplicationTimeoutException ae)
                                {
                                    // A timeout keeps polling on: the tick only pauses 0.5 s, and
                                    // because the guard stays set during the pause, ticks that
                                    // fall in it skip.
                                    Utils.HandleExpectedException(ae, true);
                                    Thread.Sleep(TimeSpan.FromSeconds(0.5));
                                }
                                catch (DisposingException de)
                                {
                                    // Once the unit is being disposed or is disposed, clearing the
                                    // flag makes every later tick return at once.
                                    Utils.HandleExpectedException(de, true);
                                    mu.ContinuouslyUpdateSensorOutputs = false;
                                }
                                catch (ObjectDisposedException oe)
                                {
                                    Utils.HandleExpectedException(oe, true);
                                    mu.ContinuouslyUpdateSensorOutputs = false;
                                }
                                catch (Exception e2)
                                {
                                    // Any other failure is logged and also stops polling, until
                                    // the next Loaded sets the flag again.
                                    Utils.HandleException(e2, false);
                                    mu.ContinuouslyUpdateSensorOutputs = false;
                                }
                                finally
                                {
                                    // Releasing the guard in finally means a failed poll cannot
                                    // block all later ticks.
                                    updateInProgress = false;
                                }
                            }
                        });
                    }
                    // The first tick comes 0.75 s from now, then one every 0.75 s.
                    updateTimer.Change(TimeSpan.FromSeconds(0.75), TimeSpan.FromSeconds(0.75));
                    mu.ContinuouslyUpdateSensorOutputs = true;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };

            Unloaded += (s, e) =>
            {
                try
                {
                    // Clearing the flag before disposing the timer makes a tick that is already
                    // queued return without reading.
                    mu.PropertyChanged -= Mu_PropertyChanged;
                    mu.ContinuouslyUpdateSensorOutputs = false;
                    if (updateTimer != null)
                    {
                        updateTimer.Dispose();
                        updateTimer = null;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so Mu and SerialNumberMUOk raise
        /// notifications under their own names.
        /// </summary>
        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }

        #endregion



        /// <summary>
        /// Returns true only for a non-empty string of exactly length characters that each pass
        /// char.IsDigit; note that char.IsDigit also accepts Unicode decimal digits other than 0 to
        /// 9.
        /// </summary>
        static bool SerialNumberIsOk(string serialNumber, int length)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return false;
            }
            if (serialNumber.Length != length)
            {
                return false;
            }
            for(int x=0;x<serialNumber.Length; x++)
            {
                if(!char.IsDigit(serialNumber[x]))
                {
                    return false;
                }
            }
            return true;
        }

        private void Mu_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; only a new serial number can change the validity
            // flag.
            if (e.PropertyName == nameof(MU.SerialNumber))
            {
                SerialNumberMUOk = SerialNumberIsOk(Mu.SerialNumber, 8);
            }
        }


        private void btnManufacturingDate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Uses the local time of the click.
            Mu.ManufacturingDate = DateTime.Now;

        }

        private async void btnExecuteAutomaticActionsMu_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The window is looked up on the UI thread before the work moves to a background
                // thread.
                var parentWindow = Window.GetWindow(this);
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Execute automatic actions");

                    foreach (var revisionTask in AssemblySetUpMU)
                    {
                        // Only tasks that are not yet done and are marked automatic run, in list
                        // order; manual tasks such as the clamp motor test are left for the
                        // operator.
                        if (revisionTask.IsDone == false && revisionTask.ExecuteAutomatically == true)
                        {
                            try
                            {
                                revisionTask.Execute(parentWindow);
                            }
                            catch (Exception ex)
                            {
                                // A failing task is logged and the loop moves on, so the closing
                                // message appears even if some tasks failed.
                                Utils.HandleException(ex, false);
                            }

                        }

                    }

                    Utils.MessageBoxImpl.MessageBoxShow(parentWindow, "All  automatic tasks are done. Fill in the serial number and manufacturing date, check for clamp motor and rotation test and save ", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                }).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnSaveMU_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            // The store call runs inside a modal wait window; a failure is logged rather than
            // passed on to the click handler.
            new WindowModalPleaseWait(Window.GetWindow(this)).doAction(() =>
            {
                try
                {
                    Mu.StoreConfiguration();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        private void btnToolPositionCheck_Check(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The exception is thrown and caught at once, so pressing this button only reports
                // it through the handler.
                throw new NotImplementedException("Disabled");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnRotationalFlagPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {

                // Only the sensor selection runs in the background; since the await does not use
                // ConfigureAwait, the message box below continues on the UI thread.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    //selected rotational flag position
                    this.tester.SelectSensorByPosition((int)MeasurementUnitInterface.SensorId.SENSOR0, true);

                });

                StringBuilder messageBoxToDo = new StringBuilder();
                messageBoxToDo.AppendLine("Power down the Software");
                messageBoxToDo.AppendLine("Power down the machine and take the rmu off the sigma machine");
                messageBoxToDo.AppendLine("Take off the MU interface backplate so you can look at the neckboard. Take out the 4 screws.");
                messageBoxToDo.AppendLine("Check For the flag. The flag has to be at the centre of the optosensor");


                Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), messageBoxToDo.ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);


            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }


        }

    }

    /// <summary>
    /// Returns true only when the machine is not busy and the opto sensor is blocked. Example:
    /// (false, true) gives true, while (true, true), (false, false) and (true, false) give false.
    /// Any input that is not exactly two boxed bools also gives false. ConvertBack returns null, so
    /// the binding only converts one way.
    /// </summary>
    public class MachinebusyandOptoConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The exact-type checks reject null and any non-bool value, such as an unset binding
            // value, so those cases fall through to false.
            if (values != null && values.Length == 2 && values[0] != null && values[0].GetType() == typeof(bool) && values[1] != null && values[1].GetType() == typeof(bool))
            {

                bool machineBusy = (bool)values[0];
                bool optoblocked = (bool)values[1];
                if (machineBusy == true)
                {
                    if (optoblocked == true)
                    {
                        return false;
                    }
                }
                if (machineBusy == false)
                {
                    if (optoblocked == true)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
