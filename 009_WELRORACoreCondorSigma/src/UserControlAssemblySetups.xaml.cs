/*
 * Hosts the assembly setup screen for a CoreCondorSigma device. The constructor builds one UI
 * element per production task from BaseAssemblySetupSigma.GetInitialSetup and fills the
 * measurement-unit and sensor setup areas. Loading the control initializes every task on a
 * background task and subscribes to the device's PropertyChanged, which keeps SerialNumberTesterOk
 * current, sets full-load-test flags and colors the save button. Button handlers log the operator
 * action and then run the automatic tasks, prepare shear or pull full-load tests, set the
 * manufacturing date or store the configuration, mostly off the UI thread, all working on the one
 * device object passed to the constructor.
 */
namespace WELRORA.CoreCondorSigma
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using WELRORA.BaseClasses;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using WELRORA.Wpf.ControlLibrary;
    using Utils = WELRORA.UtilsManaged.Utils;

    public partial class UserControlAssemblySetups : UserControlNotifyPropertyChanged, INotifyPropertyChanged, IBusyIndicator
    {
        private CoreCondorSigma _coreCondorSigma;
        private bool _isSelected;
        private bool _autotestdone;
        private bool _serialNumberTesterOk;
        /// <summary>
        /// Production tasks in the order their UI elements are shown; initialization and automatic
        /// execution both walk this same order.
        /// </summary>
        private List<IProductionTask> _assemblySetupsSigma;
        private bool _busy;

        /// <summary>
        /// Gets or sets the core condor sigma.
        /// </summary>
        /// <value>The core condor sigma.</value>
        public CoreCondorSigma CoreCondorSigma
        {
            get => this._coreCondorSigma;
            set
            {
                // Compares by reference, so assigning the same device instance again raises no
                // change notification, while any different instance does.
                if (!ReferenceEquals(this._coreCondorSigma, value))
                {
                    this._coreCondorSigma = value;
                    this.OnPropertyChanged(nameof(this.CoreCondorSigma));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged(nameof(this.IsSelected));
                }
            }
        }

        /// <summary>
        /// Gets or sets if the setup is done automatically
        /// </summary>
        /// <value><c>true</c> if [autotestdone]; otherwise, <c>false</c>.</value>
        public bool Autotestdone
        {
            get => this._autotestdone;
            set
            {
                if (this._autotestdone != value)
                {
                    this._autotestdone = value;
                    this.OnPropertyChanged(nameof(this.Autotestdone));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [serial number tester ok].
        /// </summary>
        /// <value><c>true</c> if [serial number tester ok]; otherwise, <c>false</c>.</value>
        public bool SerialNumberTesterOk
        {
            get => this._serialNumberTesterOk;
            set
            {
                if (this._serialNumberTesterOk != value)
                {
                    this._serialNumberTesterOk = value;
                    this.OnPropertyChanged(nameof(this.SerialNumberTesterOk));
                }
            }
        }

        /// <summary>
        /// Gets the assemblysetup.
        /// </summary>
        public List<IProductionTask> AssemblySetupsSigma
        {
            get => this._assemblySetupsSigma;
            set
            {
                // Reference comparison: a new list holding the same tasks still raises the
                // AssemblySetupsSigma change notification.
                if (!ReferenceEquals(this._assemblySetupsSigma, value))
                {
                    this._assemblySetupsSigma = value;
                    this.OnPropertyChanged(nameof(this.AssemblySetupsSigma));
                }
            }
        }

        /// <summary>
        /// Accepts a serial number only if it is non-empty, exactly length characters long and made
        /// entirely of digits; with length 7, "1234567" passes while "123456" (too short) and
        /// "12345a7" (letter) fail. char.IsDigit accepts any Unicode decimal digit, not only ASCII
        /// 0-9.
        /// </summary>
        private static bool SerialNumberIsOk(string serialNumber, int length)
        {
            // Null and empty input return false before Length is read, so a null serial number
            // never throws here.
            if (string.IsNullOrEmpty(serialNumber)) { return false; }
            if (serialNumber.Length != length) { return false; }
            for (int i = 0; i < serialNumber.Length; i++)
            {
                if (!char.IsDigit(serialNumber[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Busy state exposed through IBusyIndicator; the notification fires only when the value
        /// actually changes.
        /// </summary>
        public bool Busy
        {
            get => this._busy;
            set
            {
                if (this._busy != value)
                {
                    this._busy = value;
                    this.OnPropertyChanged(nameof(this.Busy));
                }
            }
        }

        public UserControlAssemblySetups()
        {
            this.InitializeComponent();
        }

        public UserControlAssemblySetups(CoreCondorSigma coreCondorSigma)
            : this()
        {
            this.CoreCondorSigma = coreCondorSigma;
            // The device must be non-null here, since it is passed on and dereferenced below; the
            // setup list must exist before the loop that builds one child element per task in list
            // order, with this control passed as owner.
            this.AssemblySetupsSigma = BaseAssemblySetupSigma.GetInitialSetup(this.CoreCondorSigma);
            //
            this.placeHolderAssemblySetups.Children.Clear();
            // The placeholder was cleared just before, so afterwards it holds exactly one element
            // per current task.
            foreach (var production in this.AssemblySetupsSigma)
            {
                this.placeHolderAssemblySetups.Children.Add(production.GetUIElement(this));
            }
            //

            var machine_parameters = this.CoreCondorSigma.MachineParameters;
            //
            var measurementUnit = this.CoreCondorSigma.MeasurementUnit;
            // Without a measurement unit both setup placeholders keep whatever content the XAML
            // gave them.
            if (measurementUnit != null)
            {
                this.placeHolderSetupMu.Content = measurementUnit.GetSetup(this.CoreCondorSigma, this.CoreCondorSigma, this.CoreCondorSigma, this);
                // Sensor setup is pointed at a Sensors folder under the machine's ResourceDir,
                // combined with Path.Combine so the separator is added as needed.
                this.placeHolderSetupSensors.Content = measurementUnit.GetSetupSensors(
                    this,
                    System.IO.Path.Combine(machine_parameters.ResourceDir, "Sensors"),
                    this.CoreCondorSigma,
                    machine_parameters,
                    this.CoreCondorSigma);
            }
            //
            this.SerialNumberTesterOk = SerialNumberIsOk(this.CoreCondorSigma.SerialNumber, 7);
            //
            if (this.tabControlAssemblySetup.Style != null)
            {
                // Header foreground is forced to white only when the tab control has a style
                // applied; the three tab header text blocks are the only elements changed.
                this.CorrectForegroundColorsTabItemHeadersOnly();
            }
            //
            this.Loaded += this.UserControlLoaded;
            // Detaching on unload pairs with the attach in UserControlLoaded, so the device stops
            // calling into a control that has left the visual tree.
            this.Unloaded += (object s, RoutedEventArgs e) =>
            {
                this.CoreCondorSigma.PropertyChanged -= this.CoreCondorSigma_propertychanged;
            };
        }

        private void CorrectForegroundColorsTabItemHeadersOnly()
        {
            foreach (var tb in new[] { this.tabTbTestersetup, this.tabTbMeasurementsetup, this.tabTbSensorsetup })
            {
                tb.Foreground = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// Runs Initialize on every production task inside one long-running task so the UI thread
        /// stays free; a task that throws is handled and the loop moves on to the next one.
        /// </summary>
        private async void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            string funcname = Utils45.GetNameOfCallingFunction();
            //
            try
            {
                // Removing before adding keeps exactly one subscription even when Loaded fires
                // more than once, as WPF does each time the control re-enters the visual tree.
                this.CoreCondorSigma.PropertyChanged -= this.CoreCondorSigma_propertychanged;
                this.CoreCondorSigma.PropertyChanged += this.CoreCondorSigma_propertychanged;
                //
                await Task.Factory.StartNew(new Action(() =>
                {
                    Utils.LogStartBackgroundTask(this, funcname, "Initialize checkup");
                    foreach (IProductionTask assemblysetup in this.AssemblySetupsSigma)
                    {
                        try
                        {
                            assemblysetup.Initialize();
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }
                }),
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning,
                TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Catches failures from the subscription or from starting the task; because of
                // ConfigureAwait(false), anything placed after the await would not run on the UI
                // thread.
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Runs one full cycle on a thread-pool thread in a fixed order: RenewDefinition, Load, log
        /// the force, mark the full-load test for the active sensor's kind as done if the force is
        /// above zero, then Unload. The returned task lets a caller await the end of the cycle, and
        /// exceptions surface through it.
        /// </summary>
        private static Task PerformLoadUnloadCycle(CoreCondorSigma coreCondorSigma)
        {
            string funcname = Utils45.GetNameOfCallingFunction();
            return Task.Run(() =>
            {
                // An unnamed thread is named after the calling function so that its trace output
                // can be told apart.
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = funcname;
                }
                //
                coreCondorSigma.RenewDefinition();
                //
                coreCondorSigma.Load(); // load
                // Formatted with the invariant culture so the trace always shows a dot as decimal
                // separator, whatever the machine locale.
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Current force = {0} [N]", coreCondorSigma.CurrentForce));
                //
                var csm = coreCondorSigma.CurrentlyActiveSensor;
                // Only a shear or pull sensor sets a flag; any other sensor type, or a force of
                // zero or below, leaves both flags unchanged.
                if (csm is CondorSigma.IShearSensor)
                {
                    if (coreCondorSigma.CurrentForce > 0.0)
                    {
                        coreCondorSigma.CurrentForceShearFullLoadTestDone = true;
                    }
                }
                else if (csm is CondorSigma.IPullSensor)
                {
                    if (coreCondorSigma.CurrentForce > 0.0)
                    {
                        coreCondorSigma.CurrentForcePullFullLoadTestDone = true;
                    }
                }
                //
                coreCondorSigma.Unload(); // unload
                Utils.ReportProgress("load/unload cycle finished");
            });
        }

        /// <summary>
        /// Reacts to three device property names and ignores all others; it runs on whichever
        /// thread the device raises PropertyChanged from.
        /// </summary>
        private void CoreCondorSigma_propertychanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SerialNumber")
            {
                // Re-evaluates the seven-digit rule on every serial number change, the same check
                // the constructor makes at startup.
                this.SerialNumberTesterOk = SerialNumberIsOk(this.CoreCondorSigma.SerialNumber, 7);
            }
            if (e.PropertyName == "CurrentForce")
            {
                // Force strictly above 2000.0 marks the full-load test of the active sensor's kind
                // as done; for example 2000.5 on a shear sensor sets the shear flag while exactly
                // 2000.0 does nothing. This handler never clears a flag.
                if (this.CoreCondorSigma.CurrentForce > 2000.0)
                {
                    var csm = this.CoreCondorSigma.CurrentlyActiveSensor;
                    //
                    if (csm is CondorSigma.IShearSensor)
                    {
                        this.CoreCondorSigma.CurrentForceShearFullLoadTestDone = true;
                    }
                    else if (csm is CondorSigma.IPullSensor)
                    {
                        this.CoreCondorSigma.CurrentForcePullFullLoadTestDone = true;
                    }
                }
            }
            //
            if (e.PropertyName == "Autotestdone")
            {
                // Highlights the save button in dark orange whenever the device reports an
                // Autotestdone change.
                this.btnsave.Background = System.Windows.Media.Brushes.DarkOrange;
            }
        }

        /// <summary>
        /// Executes every task that is not yet done and is marked ExecuteAutomatically, in list
        /// order, on a background task; failures are handled per task so one failure does not stop
        /// the rest. Afterwards the operator must confirm with OK to set Autotestdone; Cancel,
        /// which is also the default button, returns without setting it.
        /// </summary>
        private async void btnExecuteAutomaticActions_Click(object sender, RoutedEventArgs e)
        {
            string funcname = Utils45.GetNameOfCallingFunction();
            //
            Utils45.OperatorLogSend(this);
            //
            try
            {
                // The parent window is looked up here, on the UI thread, because the visual tree
                // belongs to that thread; the result is then passed to every Execute call and to
                // the message box.
                var parentWindow = Window.GetWindow(this);
                //
                await Task.Factory.StartNew(new Action(() =>
                {
                    Utils.LogStartBackgroundTask(this, funcname, "Execute automatic actions");
                    //
                    foreach (IProductionTask asty in this.AssemblySetupsSigma)
                    {
                        if (!asty.IsDone && asty.ExecuteAutomatically)
                        {
                            try
                            {
                                asty.Execute(parentWindow);
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex, false);
                            }
                        }
                    }
                    //
                    const string message = "All  automatic tasks are done. Fill in the serial number and manufacturing date and Save";
                    var result = Utils.MessageBoxImpl.MessageBoxShow(
                        parentWindow,
                        message,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Exclamation,
                        MessageBoxResult.Cancel,
                        false);
                    // Only OK reaches the assignment below, which raises this control's own
                    // Autotestdone change notification.
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    //
                    this.Autotestdone = true;
                }
                )).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Stores the local time of the click, not UTC.
        /// </summary>
        private void btnManufacturingDateNow_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            //
            this.CoreCondorSigma.ManufacturingDate = DateTime.Now;
        }

        /// <summary>
        /// Sends the operator log entry for this click.
        /// </summary>
        private void btnAirValve1Enable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        private void btnAirValve1Disable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        private void btnAirValve2Enable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        private void btnAirValve2Disable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        /// <summary>
        /// Returns the position of the first sensor assembly whose sensor implements TSensor; for
        /// [null, pull, shear] asking for IShearSensor returns 2. MeasurementUnit must be non-null,
        /// and when nothing matches it throws, which the click handlers catch in their own try
        /// blocks.
        /// </summary>
        int GetIndexFirstSensor<TSensor>() where TSensor : CondorSigma.ISensor
        {
            var csm = this.CoreCondorSigma;
            CondorSigma.ISensorAssembly[] sensor_assemblies = csm.MeasurementUnit.SensorAssemblies;
            for (int i = 0; i < sensor_assemblies.Length; i++)
            {
                var sensor_assembly = sensor_assemblies[i];
                // The null-conditional makes a null entry count as not matching instead of
                // throwing.
                if (sensor_assembly?.Sensor is TSensor)
                {
                    return i;
                }
            }
            //
            throw new Exception(string.Format("No sensor of requested type found"));
        }

        /// <summary>
        /// Prepares a shear full-load test. If the active sensor is not a shear sensor, the first
        /// shear sensor is selected by position first; either way the shear flag is reset,
        /// calibration mode is enabled and the X and Y stages are prepared for the sensor's
        /// MaxValue, all on a background task.
        /// </summary>
        private async void BtnStartShearFullLoadtest_Click(object sender, RoutedEventArgs e)
        {
            // IsSelected is held true from the click until sensor handling starts and is then set
            // back to false in both branches.
            this.IsSelected = true;
            string funcname = Utils45.GetNameOfCallingFunction();
            //
            Utils45.OperatorLogSend(this);
            //
            try
            {
                var csm = this.CoreCondorSigma;
                var sensor = csm.CurrentlyActiveSensor;
                if (!(sensor is CondorSigma.IShearSensor))
                {
                    // The search runs on the UI thread before any task starts, so a missing shear
                    // sensor throws straight into the catch below and no sensor is selected.
                    var index = GetIndexFirstSensor<CondorSigma.IShearSensor>();
                    await Task.Run(() =>
                    {
                        Utils.LogStartBackgroundTask(this, funcname, "Select sensor");
                        csm.SelectSensorByPosition(index, true);
                        //
                        csm.CurrentForceShearFullLoadTestDone = false;
                        //
                        sensor = csm.CurrentlyActiveSensor;
                        this.IsSelected = false;
                        // Calibration mode is enabled before PrepareStages, and the sensor read
                        // back after selection supplies the MaxValue target.
                        csm.EnableCalibrationMode(true, true);
                        csm.PrepareStages(sensor.MaxValue, new List<MoveApi.LinearAxis>() { MoveApi.LinearAxis.X, MoveApi.LinearAxis.Y }, false);
                    }).ConfigureAwait(false);
                    return;
                }
                //
                if (sensor is CondorSigma.IShearSensor)
                {
                    // Reads the active sensor again so its MaxValue is the one passed to
                    // PrepareStages below.
                    sensor = csm.CurrentlyActiveSensor;
                    this.IsSelected = false;
                    await Task.Factory.StartNew(new Action(() =>
                    {
                        Utils.LogStartBackgroundTask(this, funcname, "Select sensor");
                        //
                        csm.CurrentForceShearFullLoadTestDone = false;
                        //
                        csm.EnableCalibrationMode(true, true);
                        csm.PrepareStages(sensor.MaxValue, new List<MoveApi.LinearAxis>() { MoveApi.LinearAxis.X, MoveApi.LinearAxis.Y }, false);
                    }),
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default).ConfigureAwait(false);
                    //
                    return;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Same flow as the shear test but for the pull sensor and the pull flag; IsSelected here
        /// ends up reflecting whether the active sensor is a pull sensor instead of being cleared.
        /// </summary>
        private async void btnStartPullFullLoadtest_Click(object sender, RoutedEventArgs e)
        {
            string funcname = Utils45.GetNameOfCallingFunction();
            //
            Utils45.OperatorLogSend(this);

            try
            {
                var csm = this.CoreCondorSigma;
                var sensor = csm.CurrentlyActiveSensor;
                if (!(sensor is CondorSigma.IPullSensor))
                {
                    var index = GetIndexFirstSensor<CondorSigma.IPullSensor>();
                    await Task.Factory.StartNew(new Action(() =>
                    {
                        Utils.LogStartBackgroundTask(this, funcname, "Select sensor");
                        csm.SelectSensorByPosition(index, true);
                        //
                        sensor = csm.CurrentlyActiveSensor;
                        // After selection by position, IsSelected is true only if the selected
                        // sensor really is a pull sensor.
                        this.IsSelected = (sensor is CondorSigma.IPullSensor);
                        //
                        csm.CurrentForcePullFullLoadTestDone = false;
                        csm.EnableCalibrationMode(true, true);
                        csm.PrepareStages(sensor.MaxValue, new List<MoveApi.LinearAxis>() { MoveApi.LinearAxis.X, MoveApi.LinearAxis.Y }, false);
                    }),
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default).ConfigureAwait(false);
                    //
                    return;
                }
                if (sensor is CondorSigma.IPullSensor)
                {
                    sensor = csm.CurrentlyActiveSensor;
                    this.IsSelected = (sensor is CondorSigma.IPullSensor);
                    await Task.Factory.StartNew(new Action(() =>
                    {
                        Utils.LogStartBackgroundTask(this, funcname, "Select sensor");
                        //
                        csm.CurrentForcePullFullLoadTestDone = false;
                        //
                        csm.EnableCalibrationMode(true, true);
                        csm.PrepareStages(sensor.MaxValue, new List<MoveApi.LinearAxis>() { MoveApi.LinearAxis.X, MoveApi.LinearAxis.Y }, false);
                    }),
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default).ConfigureAwait(false);
                    //
                    return;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// StoreConfiguration runs inside the action handed to the please-wait window; exceptions
        /// are handled inside that action so none escape it.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            //
            new WindowModalPleaseWait(Window.GetWindow(this), null, null).doAction(new Action(() =>
            {
                try
                {
                    this.CoreCondorSigma.StoreConfiguration();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }));
        }

        /// <summary>
        /// Turns calibration mode off on a long-running task, then prepares the stages with a zero
        /// target and no axis list; because of ConfigureAwait(false) that PrepareStages call runs
        /// on a thread-pool thread, not the UI thread.
        /// </summary>
        private async void btnEnableToolProtect(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            //
            try
            {
                await Task.Factory.StartNew(new Action(() =>
                {
                    Utils45.LogStartBackgroundTask(this);
                    this.CoreCondorSigma.EnableCalibrationMode(false, true);
                }),
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default).ConfigureAwait(false);
                //
                this.CoreCondorSigma.PrepareStages(0.0, null, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
