/*
 * Service-screen control that lets an operator drive a CoreCondorSigma tester by hand and inspect
 * it. The constructor builds the dynamic parts of the UI from the model: joystick editors, motor
 * panels, status bar and lights. It also restores expander states from Settings and registers a
 * shutdown hook that writes them back. Loaded and Unloaded form a pair: Loaded subscribes to
 * MuChanged and SetLed and sets the work area mode to Develop. Unloaded removes both handlers,
 * warns about unsaved configuration and sets the mode back to Null. Tab contents are built lazily
 * in RequestBringIntoView handlers. Button handlers forward commands to CoreCondorSigma, pushing
 * long operations onto background tasks and routing every exception to Utils.HandleException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using Microsoft.Win32;
using WELRORA.CondorSigma;
using WELRORA.ForceGraphDataVisualizer;
using WELRORA.ImageStoreImpl;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using Visibility = System.Windows.Visibility;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlCoreCondorSigma.xaml
    /// </summary>
    internal partial class UserControlCoreCondorSigma : UserControl, INotifyPropertyChanged,
        IMustBeNotifiedWhenFiducialParametersSaved
    {
        /// <summary>
        /// Folder under Utils.BaseDir where recorded samples are written and where the view-graph
        /// dialog opens. It is assigned inside the constructor's try block, so an exception raised
        /// earlier in that block leaves it null.
        /// </summary>
        private readonly string resultDir;

        /// <summary>
        /// Taken from the model in the constructor and handed to every
        /// HelperClassShowSelectionOfMeasurementDataGraphically this control creates for showing
        /// graphs.
        /// </summary>
        private readonly CompositionContainer compositionContainer;

        /// <summary>
        /// Switch read by the lazy tab builders; they log their own call only when its level
        /// reaches Verbose. Being a TraceSwitch, its level can be set through the application
        /// configuration under the name "logBuildingUpUI".
        /// </summary>
        private static readonly TraceSwitch tsBuildingUpUI = new TraceSwitch("logBuildingUpUI",
            "Trace calls to event handlers of the UI and other Building UI related function calls");

        /// <summary>
        /// Model behind the whole screen; the setter is private and raises PropertyChanged only
        /// when a different instance is assigned. The later properties with a backing field follow
        /// the same compare-then-notify pattern, each passing its own name as a literal string, so
        /// a rename must update that string as well.
        /// </summary>
        public CoreCondorSigma CoreCondorSigma
        {
            get { return _coreCondorSigma; }
            private set
            {
                if (_coreCondorSigma != value)
                {
                    _coreCondorSigma = value;
                    OnPropertyChanged("CoreCondorSigma");
                }
            }
        }

        private CoreCondorSigma _coreCondorSigma;

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            private set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }

        private IUserRightsEvaluator _userRightsEvaluator;

        /// <summary>
        /// Path chosen in btnBrowseLocationXYTableMapFile_Click and sent by
        /// btnSendXYTableMapValues_Click. If no file has been browsed, the send passes null.
        /// </summary>
        public string PathXYTableMapData
        {
            get { return _pathXYTableMapData; }
            private set
            {
                if (_pathXYTableMapData != value)
                {
                    _pathXYTableMapData = value;
                    OnPropertyChanged("PathXYTableMapData");
                }
            }
        }

        private string _pathXYTableMapData;

        /// <summary>
        /// Stage side used when the XY table map is enabled through the extended command and when
        /// the map recording window is opened. The constructor starts it at StagePosition.Left.
        /// </summary>
        public StagePosition SelectedXYTableMapDataStagePosition
        {
            get { return _selectedXYTableMapDataStagePosition; }
            set
            {
                if (_selectedXYTableMapDataStagePosition != value)
                {
                    _selectedXYTableMapDataStagePosition = value;
                    OnPropertyChanged("SelectedXYTableMapDataStagePosition");
                }
            }
        }

        private StagePosition _selectedXYTableMapDataStagePosition;


        /// <summary>
        /// Plain auto-properties like this one and the four below raise no PropertyChanged. Bound
        /// controls therefore do not see changes made from code, and handlers read the current
        /// value only at the moment of a click.
        /// </summary>
        public FlashImageLocation ImageLocationToFlash { get; set; }

        /// <summary>
        /// Distance, Speed and Angle are passed unchanged to MoveRelativeXY by the two
        /// relative-move buttons; the tool-angle variant swaps Angle for the current p position.
        /// </summary>
        public double Distance { get; set; }

        public double Speed { get; set; }

        public double Angle { get; set; }

        /// <summary>
        /// Chooses between GotoPositionWithFlyHeight, which also uses FlyHeight, and plain
        /// GotoPosition in GotoLocationAsync.
        /// </summary>
        public bool UseFlyHeight { get; set; }

        /// <summary>
        /// Read straight from Settings on each access, with no change notification.
        /// EvaluateUpdateFirmwareButtons uses it to enable the firmware button unconditionally.
        /// </summary>
        public bool FactoryMode
        {
            get { return Settings.Default.FactoryMode; }
        }


        /// <summary>
        /// Set only by EvaluateUpdateFirmwareButtons, from the out flag of IsUpdateFirmwareSafe. In
        /// factory mode it keeps whatever value it held before.
        /// </summary>
        public bool UpdateFirmware100PercentSafe
        {
            get { return _updateFirmware100PercentSafe; }
            set
            {
                if (_updateFirmware100PercentSafe != value)
                {
                    _updateFirmware100PercentSafe = value;
                    OnPropertyChanged("UpdateFirmware100PercentSafe");
                }
            }
        }

        private bool _updateFirmware100PercentSafe;

        /// <summary>
        /// Signal whose filter the enable and disable filter buttons switch on and off.
        /// </summary>
        public FilteredSignal FilteredSignal
        {
            get { return _filteredSignal; }
            set
            {
                if (_filteredSignal != value)
                {
                    _filteredSignal = value;
                    OnPropertyChanged("FilteredSignal");
                }
            }
        }

        private FilteredSignal _filteredSignal;

        /// <summary>
        /// Initialize to last persisted value => fill from properties
        /// </summary>
        public PositionDataType PositionDataType
        {
            // Settings stores the value as an int; it is narrowed to byte and then cast to the
            // enum. A stored 1 yields (PositionDataType)1, while a stored value above 255 would
            // keep only its low byte.
            get { return (PositionDataType) (byte) Settings.Default.PositionDataType; }

            set
            {
                // Writes and saves the settings file only when the value really differs, so
                // re-selecting the same item costs no disk write.
                if (Settings.Default.PositionDataType != (int) value)
                {
                    Settings.Default.PositionDataType = (int) value;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Test that btnExecuteTest_Click sends through SendCommandTestExecuteTest.
        /// </summary>
        public TestTypes SelectedTestType
        {
            get { return _selectedTestType; }
            set
            {
                if (_selectedTestType != value)
                {
                    _selectedTestType = value;
                    OnPropertyChanged("SelectedTestType");
                }
            }
        }

        private TestTypes _selectedTestType;


        /// <summary>
        /// The constructor builds this as a new PIDParameters from the model's values, so editing
        /// it on screen does not touch the model's instance. btnPidParameters_Click sends its
        /// gains.
        /// </summary>
        public UtilsManaged.PIDParameters MotionPidParameters
        {
            get { return _motionPidParameters; }
            set
            {
                if (_motionPidParameters != value)
                {
                    _motionPidParameters = value;
                    OnPropertyChanged("MotionPidParameters");
                }
            }
        }

        private UtilsManaged.PIDParameters _motionPidParameters;


        /// <summary>
        /// Default target for Goto location 1 with all four axes enabled. btnGetLocation1_Click
        /// overwrites x, y, z and p in place on this same instance, leaving the Move flags as they
        /// are. btnSetMachineReferencePosition_Click sends its x, y and z.
        /// </summary>
        public PositionWithEnabledAxes Location1 { get; set; } = new PositionWithEnabledAxes
        {
            x = 0.11142185, y = 0.14928699, z = 2e-07, p = 356,
            MoveX = true, MoveY = true, MoveZ = true, MoveP = true
        };

        /// <summary>
        /// Second stored target, filled by btnGetLocation2_Click and used by btnGotoLocation2_Click
        /// in the same way as Location1.
        /// </summary>
        public PositionWithEnabledAxes Location2 { get; set; } = new PositionWithEnabledAxes
        {
            x = 0.3386359, y = 0.00057724, z = 4.2e-07, p = 356,
            MoveX = true, MoveY = true, MoveZ = true, MoveP = true
        };

        /// <summary>
        /// Passed to GotoPositionWithFlyHeight when UseFlyHeight is set; ignored otherwise.
        /// </summary>
        public double FlyHeight { get; set; } = 0.0001;

        /// <summary>
        /// Passed to both GotoPosition variants in GotoLocationAsync.
        /// </summary>
        public bool MoveXYSimultanously { get; set; } = true;


        /// <summary>
        /// Used directly only through the chaining from the model-taking constructor below. A
        /// failure in InitializeComponent is reported rather than thrown, so construction goes on
        /// with whatever named elements were created.
        /// </summary>
        public UserControlCoreCondorSigma()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Wires the screen to a model. It runs the parameterless constructor first so that the
        /// XAML elements exist before they are filled here.
        /// </summary>
        public UserControlCoreCondorSigma(CoreCondorSigma coreCondorSigma, bool displayStatusbar,
            IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            CoreCondorSigma = coreCondorSigma;
            UserRightsEvaluator = userRightsEvaluator;

            // compositionContainer is readonly and is assigned outside the try block, so it is
            // always set once the coreCondorSigma argument is non-null.
            compositionContainer = coreCondorSigma.CompositionContainer;

            SelectedXYTableMapDataStagePosition = StagePosition.Left;

            // Most XAML bindings resolve against the model. The few elements that need this
            // control or Settings get their own DataContext below.
            DataContext = coreCondorSigma;

            MotionPidParameters= new UtilsManaged.PIDParameters(coreCondorSigma.MotionPidParameters);

            // The flash-image-location combo binds to ImageLocationToFlash on this control, not on
            // the model.
            cmbFlashImageLocation.DataContext = this;

            Settings settings = Settings.Default;
            // The firmware image location element binds to Settings, so a path stored by
            // btnBrowseLocationDspFirmwareImage_Click appears there.
            uiElementFirmwareImageLocation.DataContext = settings;

            // Default flash target for manual firmware updates. Because the property does not
            // notify, this value is in place before the combo reads its binding, which happens
            // after construction.
            ImageLocationToFlash = FlashImageLocation.DspApp;

            try
            {
                if (displayStatusbar)
                {
                    // The status bar is built only when the caller asks for it; otherwise the
                    // placeholder stays empty.
                    placeHolderTesterStatusBar.Content = CoreCondorSigma.GetUIElementState(null,userRightsEvaluator,null);
                }

                // Tab header texts are forced to white only when the tab control has a style
                // applied.
                if (tabControlServiceScreen.Style != null)
                {
                    CorrectForegroundColorsTabItemHeadersOnly(new[]
                    {
                        tabTbConfigTester, tabTbManuallyControlTester,
                        tabTbProductionAid, tabTbConfigMu, tabTbManuallyControlMu, tabTbAssemblySetups,
                        tabTbProductionAidMu
                    });
                }

                // Assigned here, inside the try block. Any exception above this line therefore
                // leaves resultDir null for the recording and graph handlers.
                resultDir = Path.Combine(Utils.BaseDir, "Results");

                // The check-box panel created here is read back by
                // GetWhatToShowFromListOfCheckBoxes when a graph is shown, which casts the
                // placeholder's content to a Panel.
                placeHolderCheckBoxes.Content = HelperClassShowSelectionOfMeasurementDataGraphically.GetGraphCheckBoxes(
                    true);

                placeHolderIO.Content= new UserControlSigmaIO();

                placeHolderLights.Content = coreCondorSigma.GetUIElementLight(null);

                // Joystick editors exist only when joysticks are connected. The container is
                // cleared first so that it holds just the panels built here.
                if (coreCondorSigma.JoysticksConnected)
                {
                    placeHolderJoystickProperties.Children.Clear();

                    var joysticks = coreCondorSigma.JoystickParametersList;
                    if (joysticks != null)
                    {
                        foreach (var joystick in joysticks)
                        {
                            // Each editor works on a Clone of the model's joystick entry. The
                            // clone is stored in the Send button's Tag, so Send transmits whatever
                            // was edited in the panel beside it.
                            JoystickParameters item = joystick.Clone() as JoystickParameters;
                            var stackPanel = new StackPanel();
                            stackPanel.Children.Add(item.getUiElementEditProperies());
                            Button button = new Button { Content = "Send", Tag = item };
                            button.Click += btnSendJoystickParameters_Click;
                            stackPanel.Children.Add(button);
                            placeHolderJoystickProperties.Children.Add(stackPanel);
                        }
                    }
                }


                // Saves the expander states when the dispatcher shuts down, which is application
                // exit. A failure is reported, not thrown, so it cannot disturb shutdown.
                this.Dispatcher.ShutdownStarted += new EventHandler(delegate
                {
                    try
                    {
                        settings.exp0 = exp0.IsExpanded;
                        settings.exp1 = exp1.IsExpanded;
                        settings.exp2 = exp2.IsExpanded;
                        settings.exp3 = exp3.IsExpanded;
                        settings.exp4 = exp4.IsExpanded;
                        settings.exp5 = exp5.IsExpanded;
                        settings.exp6 = exp6.IsExpanded;
                        settings.exp7 = exp7.IsExpanded;
                        settings.exp8 = exp8.IsExpanded;
                        settings.exp9 = exp9.IsExpanded;
                        settings.exp10 = exp10.IsExpanded;
                        settings.exp11 = exp11.IsExpanded;
                        settings.exp12 = exp12.IsExpanded;

                        // Settings.Save writes every setting, so this also persists values changed
                        // elsewhere without an explicit save, such as
                        // LastLocationDspFirmwareImage.
                        settings.Save();
                    }
                    catch (Exception ex1)
                    {
                        Utils.HandleException(ex1);
                    }
                });

                // One group box per linear axis, headed by its AxisId, holding the axis'
                // manual-control and temperature-correction elements. An empty or null axis list
                // leaves the container empty.
                containerMotorControls.Children.Clear();
                var axes = coreCondorSigma.LinearAxes;
                if (axes != null)
                {
                    foreach (BaseAxisLinear axis in axes)
                    {
                        StackPanel panel = new StackPanel();

                        panel.Children.Add(axis.GetUiElementManualControl(coreCondorSigma));
                        panel.Children.Add(axis.GetUiElementTemperatureCorrection(coreCondorSigma));

                        GroupBox m = new GroupBox
                        {
                            Header = axis.AxisId,
                            Content = panel
                        };

                        containerMotorControls.Children.Add(m);
                    }
                }

                // Expander states are restored only after the shutdown hook is registered and the
                // dynamic content is built. The thirteen names must match the ones saved in the
                // hook above.
                exp0.IsExpanded = settings.exp0;
                exp1.IsExpanded = settings.exp1;
                exp2.IsExpanded = settings.exp2;
                exp3.IsExpanded = settings.exp3;
                exp4.IsExpanded = settings.exp4;
                exp5.IsExpanded = settings.exp5;
                exp6.IsExpanded = settings.exp6;
                exp7.IsExpanded = settings.exp7;
                exp8.IsExpanded = settings.exp8;
                exp9.IsExpanded = settings.exp9;
                exp10.IsExpanded = settings.exp10;
                exp11.IsExpanded = settings.exp11;
                exp12.IsExpanded = settings.exp12;

                // Subscriptions to model events happen in Loaded, not here, so that every Unloaded
                // removal has a matching earlier add.
                Loaded += UserControlCoreCondorSigma_Loaded;
                Unloaded += UserControlCoreCondorSigma_Unloaded;

                // Hides the stop-joystick-calibration button when the model's BuildTime is at or
                // above minimumBuildTime4ZeroPoint; otherwise the button stays as the XAML defines
                // it.
                if (coreCondorSigma.BuildTime >= coreCondorSigma.minimumBuildTime4ZeroPoint)
                {
                    btnStopJoystickCalibration.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Runs each time the control enters the visual tree, which can happen more than once.
        /// Every subscription made here is undone in UserControlCoreCondorSigma_Unloaded.
        /// </summary>
        private void UserControlCoreCondorSigma_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.CoreCondorSigma.MuChanged += MotherBoard_MuChanged;

                // The LED handler is attached only when Settings.ActivateLEDS is true. Unloaded
                // still removes it, and removing a handler that was never added does nothing.
                if (Settings.Default.ActivateLEDS)
                {
                    this.CoreCondorSigma.SetLed += motherBoard_SetLed;
                }

                // Asks the board for fresh temperatures on every load, then decides whether the
                // firmware button may be used.
                UpdateTemperaturesSafe();

                EvaluateUpdateFirmwareButtons();

                // Paired with SetWorkAreaMode(WorkAreaMode.Null) in the Unloaded handler.
                this.CoreCondorSigma.SetWorkAreaMode(WorkAreaMode.Develop);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Undoes Loaded. If the Sigma or the measurement unit reports dirty configuration, it
        /// shows one message naming each changed part and reminding the operator to store it.
        /// </summary>
        private void UserControlCoreCondorSigma_Unloaded(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                this.CoreCondorSigma.SetLed -= motherBoard_SetLed;
                this.CoreCondorSigma.MuChanged -= MotherBoard_MuChanged;

                // Both dirty flags are read before any message is built. measurementUnit may be
                // null when no unit is attached, in which case only the Sigma flag counts.
                var sigmaConfigChanged = this.CoreCondorSigma.configIsDirty;
                
                var measurementUnit = this.CoreCondorSigma
                    .MeasurementUnit;
                var muConfigChanged = measurementUnit != null && measurementUnit.ConfigIsDirty;

                if (sigmaConfigChanged || muConfigChanged)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    if (sigmaConfigChanged)
                    {
                        stringBuilder.AppendLine("The Sigma's configuration has changed (by joystick and/or axis calibraton commands in manual mode)");
                    }

                    if (muConfigChanged)
                    {
                        stringBuilder.AppendLine("The measurement unit's configuration has changed (by rotation axis calibration command in manual mode)");
                    }

                    stringBuilder.AppendLine("Do not forget to store the configuration");

                    // The message box is owned by the window that contains this control, found
                    // through Window.GetWindow.
                    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), stringBuilder.ToString(),
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);


                }

                // Leaving the screen always clears IgnoreJoystickButtons on the model, whatever
                // this screen set earlier.
                this.CoreCondorSigma.IgnoreJoystickButtons = false;

                this.CoreCondorSigma.SetWorkAreaMode(WorkAreaMode.Null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// Factory mode enables the firmware button without asking the model, leaving
        /// UpdateFirmware100PercentSafe unchanged. Otherwise IsUpdateFirmwareSafe decides: true
        /// enables the button and copies its out flag into the property, while false disables the
        /// button and clears the property.
        /// </summary>
        private void EvaluateUpdateFirmwareButtons()
        {
            if (FactoryMode)
            {
                btnUpdateFirmware.IsEnabled = true;
                return;
            }

            bool updateFirmwareAlwaysSafe;
            if (CoreCondorSigma.IsUpdateFirmwareSafe(out updateFirmwareAlwaysSafe))
            {
                UpdateFirmware100PercentSafe = updateFirmwareAlwaysSafe;
                btnUpdateFirmware.IsEnabled = true;
                return;
            }

            // Reached only when the model reports the update as not safe; both the flag and the
            // button are turned off.
            UpdateFirmware100PercentSafe = false;
            btnUpdateFirmware.IsEnabled = false;
        }


        /// <summary>
        /// Sends one temperature request for the DSP board and one for each non-null linear axis.
        /// An IOException is treated as expected and goes to HandleExpectedException; any other
        /// exception goes to HandleException. Neither is rethrown, so Loaded and the update button
        /// continue.
        /// </summary>
        private void UpdateTemperaturesSafe()
        {
            try
            {
                CoreCondorSigma.SendCommandGenericGetTemperature(TemperatureSensorId.DSP_Board);

                var axes = CoreCondorSigma.LinearAxes;
                if (axes != null)
                {
                    foreach (BaseAxisLinear axis in axes)
                    {
                        if (axis != null)
                        {
                            // Maps the axis id to its temperature sensor through the Motherboard
                            // helper before requesting it.
                            TemperatureSensorId temperature_sensor_id =
                                Motherboard.MotionAxisToTemperatureSensorId(axis.AxisId);
                            CoreCondorSigma.SendCommandGenericGetTemperature(temperature_sensor_id);
                        }
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                Utils.HandleExpectedException(ex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// Sets the Foreground of each passed TextBlock to white; the constructor calls it only
        /// when the tab control is styled.
        /// </summary>
        private static void CorrectForegroundColorsTabItemHeadersOnly(IEnumerable<TextBlock> textBlocks)
        {
            foreach (var textBlock in textBlocks)
            {
                textBlock.Foreground = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// event handler in charge for signaling events in the UI
        /// </summary>
        private void motherBoard_SetLed(object sender, SetLedEventArgs e)
        {
            // All work runs inside QueueInvoke, the same wrapper MuChanged uses for its UI
            // changes, and failures are reported instead of rethrown.
            this.QueueInvoke(delegate
            {
                try
                {
                    // Grows the LED row until it has an entry at e.Index, creating any missing
                    // ones from the current count upward. Example: with no children and Index 3,
                    // LEDs 0 to 3 are added, each switched off. Afterwards only LED 3 takes e.On.
                    // When Index is already below the count, no LED is added and only the existing
                    // one is switched.
                    for (int i = placeHolderLEDS.Children.Count; i < 1 + e.Index; i++)
                    {
                        // The loop index doubles as the module number: (ModuleTypes)(byte)i gives
                        // the tooltip text and the Tag of the Start and Stop buttons.
                        ModuleTypes moduleType = ((ModuleTypes) (byte) i);
                        string moduleName = moduleType.ToString();


                        UserControlStatusLed userControlStatusLed = new UserControlStatusLed
                        {
                            ColorOn = Colors.LightGreen,
                            ColorOff = Colors.Red,
                            IsOn = false,
                            Text = "",
                            ToolTip = moduleName
                        };

                        placeHolderLEDS.Children.Add(userControlStatusLed);

                        // Every module except StateMachine also gets a group box with Start and
                        // Stop buttons, handled by btnStart_Click and btnStop_Click.
                        if (moduleType != ModuleTypes.StateMachine)
                        {
                            GroupBox groupBox = new GroupBox { Header = moduleName };

                            var panel = new StackPanel { Orientation = Orientation.Horizontal };
                            Button buttonStart = new Button { Content = "Start", Tag = moduleType };
                            buttonStart.Click += btnStart_Click;
                            panel.Children.Add(buttonStart);
                            Button buttonStop = new Button { Content = "Stop", Tag = moduleType };
                            buttonStop.Click += btnStop_Click;
                            panel.Children.Add(buttonStop);
                            groupBox.Content = panel;

                            placeHolderModules.Children.Add(groupBox);
                        }
                    }

                    (placeHolderLEDS.Children[e.Index] as UserControlStatusLed).IsOn = e.On;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }


        /// <summary>
        /// Starts recording: it reads the wanted frequency on the UI thread, then on a long-running
        /// task it remembers the current frequency, applies the new one, sets the position data
        /// type and clears the samples.
        /// </summary>
        private async void btnStartRecording_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // double.Parse uses the current culture; text it cannot parse throws before any
                // task starts, and the catch below reports it.
                var SollWertSampleFrequency = double.Parse(tbSollWertSampleFrequency.Text);

                await Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask(this,
                            string.Format(CultureInfo.InvariantCulture, "Recording sample @ {0} [Hz] ...",
                                SollWertSampleFrequency));

                        // The frequency stored here is restored by btnStopRecording_Click in its
                        // finally block.
                        oldSampleFrequency = CoreCondorSigma.SampleFrequency;

                        CoreCondorSigma.SetSampleFrequency(SollWertSampleFrequency);

                        // Uses the PositionDataType last chosen on screen, which is persisted in
                        // Settings.
                        CoreCondorSigma.SendCommandMotionSetPositionDataType(PositionDataType);
                        CoreCondorSigma.ForceGraphDataClear();
                    }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Shared between the start and stop recording handlers. If stop is clicked without a
        /// previous start, its default 0.0 is the value restored.
        /// </summary>
        private double oldSampleFrequency;


        /// <summary>
        /// Builds a timestamped name of the form JustRawData_&lt;time&gt;.xml. The view-graph
        /// dialog's first filter matches this pattern.
        /// </summary>
        private static string SuggestFileNameJustRawData()
        {
            return "JustRawData_" + Utils.FormatDateTimeForFileName(DateTime.Now) + ".xml";
        }

        /// <summary>
        /// Stops recording: it fetches the collected samples, then on a background task clears the
        /// buffer, switches the position data type back to SendRawPositionData and saves the
        /// samples as XML and as CSV. Back on the UI thread it shows them as a graph. The finally
        /// block restores the saved sample frequency whether or not this succeeds.
        /// </summary>
        private async void btnStopRecording_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var path = Path.Combine(resultDir,
                    SuggestFileNameJustRawData());

                // The sample list is read from the model before the background task calls
                // ForceGraphDataClear. The save and the graph then use this fetched reference.
                List<ForceGraphData> measurementSamples = CoreCondorSigma.ForceGraphDatas;
                // ConfigureAwait(true) brings the continuation back to the UI thread, which the
                // check-box panel and Window.GetWindow below need.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Storing recorded samples");

                    CoreCondorSigma.ForceGraphDataClear();
                    CoreCondorSigma.SendCommandMotionSetPositionDataType(PositionDataType.SendRawPositionData);

                    // Without samples no file is written, but the graph is still requested with
                    // the null list.
                    if (measurementSamples != null)
                    {
                        ForceGraphData.Save(path, measurementSamples);

                        // The CSV file shares the XML file's name and location, with the extension
                        // changed to .csv.
                        ForceGraphData.SaveAsCSV(Path.ChangeExtension(path, ".csv"), measurementSamples);
                    }
                }).ConfigureAwait(true);

                var whatToShow = HelperClassShowSelectionOfMeasurementDataGraphically.GetWhatToShowFromListOfCheckBoxes(
                    (placeHolderCheckBoxes.Content as System.Windows.Controls.Panel).Children);

                var helper = new HelperClassShowSelectionOfMeasurementDataGraphically(compositionContainer);
                helper.ShowGraphFromInMemorySamples(Window.GetWindow(this), whatToShow, path, measurementSamples);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // Runs even when saving or showing the graph fails, so the sample frequency never
                // stays at the recording value.
                CoreCondorSigma.SetSampleFrequency(oldSampleFrequency);
            }
        }


        /// <summary>
        /// Records one short Z move at the highest sample frequency and shows it as a graph. Inside
        /// PerformAction it sets the data type, clears the buffer, waits 0.2 s, issues a relative Z
        /// move, waits 1.5 s, takes the samples, then clears the buffer and switches back to raw
        /// position data.
        /// </summary>
        private async void btnRecordZMove_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var path = Path.Combine(resultDir,
                    SuggestFileNameJustRawData());

                List<ForceGraphData> measurementSamples = CoreCondorSigma.ForceGraphDatas;
                await Task.Factory.StartNew(() =>
                {
                    Utils.LogStartBackgroundTask(this, Utils45.GetNameOfCallingFunction(), "Recording positioning");

                    // The current frequency is kept in a local so that it can be put back once
                    // PerformAction returns.
                    var oldFrequency = CoreCondorSigma.SampleFrequency;

                    CoreCondorSigma.SetSampleFrequency(CoreCondorSigma.MaxSampleFrequency);
                    CoreCondorSigma.PerformAction(() =>
                    {
                        CoreCondorSigma.SendCommandMotionSetPositionDataType(PositionDataType);
                        CoreCondorSigma.ForceGraphDataClear();
                        Thread.Sleep(TimeSpan.FromSeconds(0.2));
                        CoreCondorSigma.SendCommandMotionMoveRelPositionLinear(MotionAxes.Z, 0.0001, 0.0001);
                        Thread.Sleep(TimeSpan.FromSeconds(1.5));
                        // Reassigns the captured local, so the save and the graph after the task
                        // use the samples taken here rather than the list read before the task
                        // started.
                        measurementSamples = CoreCondorSigma.ForceGraphDatas;
                        CoreCondorSigma.ForceGraphDataClear();
                        CoreCondorSigma.SendCommandMotionSetPositionDataType(PositionDataType.SendRawPositionData);
                    }, CancellationToken.None);

                    CoreCondorSigma.SetSampleFrequency(oldFrequency);


                    // As in btnStopRecording_Click, the XML and CSV files are written only when
                    // samples were returned.
                    if (measurementSamples != null)
                    {
                        ForceGraphData.Save(path, measurementSamples);

                        ForceGraphData.SaveAsCSV(Path.ChangeExtension(path, ".csv"), measurementSamples);
                    }
                }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default).ConfigureAwait(true);

                // The continuation resumes on the UI thread (ConfigureAwait(true)), where the
                // check boxes are read and the graph window is opened.
                var whatToShow = HelperClassShowSelectionOfMeasurementDataGraphically.GetWhatToShowFromListOfCheckBoxes(
                    (placeHolderCheckBoxes.Content as System.Windows.Controls.Panel).Children);

                var helper = new HelperClassShowSelectionOfMeasurementDataGraphically(compositionContainer);
                helper.ShowGraphFromInMemorySamples(Window.GetWindow(this), whatToShow, path, measurementSamples);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Lets the operator pick a saved recording, starting in resultDir, and shows it through
        /// ShowGraph. Cancelling the dialog does nothing.
        /// </summary>
        private void btnViewGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // The first two filters match files produced by SuggestFileNameJustRawData and its
                // CSV sibling; the last two allow any XML file or any file.
                dlg.Filter =
                    "Just raw data (JustRawData_*.xml)|JustRawData_*.xml|Just raw data (JustRawData_*.csv)|JustRawData_*.csv|All xml files (*.xml)|*.xml|All files (*.*)|*.*";
                dlg.InitialDirectory = resultDir;

                // Show open file dialog box
                bool? result = dlg.ShowDialog();

                // Process open file dialog box results 
                if (result == true)
                {
                    // Open document 
                    ShowGraph(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Reads samples from the file with ForceGraphData.ReadSamples and shows them with the
        /// series currently ticked in the check-box panel, passing the file name as the graph's
        /// source path.
        /// </summary>
        private void ShowGraph(string fileName)
        {
            var measurementSamples = ForceGraphData.ReadSamples(fileName);

            var whatToShow =
                HelperClassShowSelectionOfMeasurementDataGraphically.GetWhatToShowFromListOfCheckBoxes((placeHolderCheckBoxes.Content as System.Windows.Controls.Panel)
                    .Children);

            var helper = new HelperClassShowSelectionOfMeasurementDataGraphically(compositionContainer);
            helper.ShowGraphFromInMemorySamples(Window.GetWindow(this), whatToShow, fileName, measurementSamples);
        }


        /// <summary>
        /// just in time UI building for production aid
        /// </summary>
        private void PlaceHolderInfoProductionAid_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                // Builds the production-aid view once, on first display; later requests keep the
                // existing content. The null check on the model covers the parameterless
                // constructor path.
                if ((placeHolderInfoProductionAid.Content == null) && (this.CoreCondorSigma != null))
                {
                    placeHolderInfoProductionAid.Content = new UserControlProductionAid(this.CoreCondorSigma);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// just in time UI building for production aid
        /// </summary>
        private void PlaceHolderInfoProductionAidMu_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                // Builds the measurement-unit production aid once. When the attached device is not
                // an IMeasurementUnit, for example a bootloader, the content stays null and the
                // next request tries again.
                if (placeHolderInfoProductionAidMu.Content == null)
                {
                    var measurementUnitCommanParser =
                        CoreCondorSigma.MeasurementUnitOrBootLoader as IMeasurementUnit;

                    if (measurementUnitCommanParser != null)
                    {
                        placeHolderInfoProductionAidMu.Content = measurementUnitCommanParser.GetUserControlProductionAid();
                    }
                    else
                    {
                        placeHolderInfoProductionAidMu.Content = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// just in time UI building
        /// </summary>
        void PlaceHolderInfoMu_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                // Builds the measurement-unit info view once if a model exists. Whatever the
                // result, the placeholder is then collapsed when it has no content and shown
                // otherwise.
                if ((placeHolderInfoMu.Content == null) && (this.CoreCondorSigma != null))
                {
                    placeHolderInfoMu.Content = GetUserControlsInfoMu(this.CoreCondorSigma.MeasurementUnit);
                }

                var content = this.placeHolderInfoMu.Content;
                placeHolderInfoMu.Visibility = content == null ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// just in time UI building for assembly setups
        /// </summary>
        void PlaceHolderAssembySetups_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }
        }

        /// <summary>
        /// Returns the properties view only for a real IMeasurementUnit, passing the model for its
        /// three interface parameters along with the rights evaluator and machine parameters. For
        /// anything else, including null, it returns null.
        /// </summary>
        private UIElement GetUserControlsInfoMu(IMuCommandParser measurementUnitOrBootLoader)
        {
            var measurementUnit = measurementUnitOrBootLoader as IMeasurementUnit;
            if (measurementUnit != null)
            {
                return measurementUnit
                    .GetUserControlProperties(
                        this.CoreCondorSigma,
                        this.CoreCondorSigma,
                        this.CoreCondorSigma, UserRightsEvaluator,
                        this.CoreCondorSigma.MachineParameters);
            }

            return null;
        }

        /// <summary>
        /// Unlike the info view, the manual-control view is built for any non-null
        /// IMuCommandParser, so it also exists when only a bootloader is attached.
        /// </summary>
        private UIElement GetUserControlControlMu(IMuCommandParser measurementUnitOrBootLoader)
        {
            if (measurementUnitOrBootLoader != null)
            {
                return measurementUnitOrBootLoader.GetUserControlManualControl(UserRightsEvaluator,
                       CoreCondorSigma,
                       CoreCondorSigma.MachineParameters,
                       CoreCondorSigma
                       );
            }

            return null;
        }

        /// <summary>
        /// Reacts to a measurement unit or bootloader being attached or detached, doing all UI work
        /// through QueueInvoke. On attach, only the placeholders that are currently selected are
        /// rebuilt. The others are cleared to null so that their RequestBringIntoView handlers
        /// rebuild them from the new device when they are next shown.
        /// </summary>
        void MotherBoard_MuChanged(object sender, MuChangedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            if (e.attached)
            {
                this.QueueInvoke(delegate
                {
                    if (placeHolderInfoMu.IsSelected)
                    {
                        placeHolderInfoMu.Content = GetUserControlsInfoMu(e.measurementUnitOrBootLoader);
                    }
                    else
                    {
                        placeHolderInfoMu.Content = null;
                    }

                    // Made visible even when GetUserControlsInfoMu returned null, for example for
                    // a bootloader. PlaceHolderInfoMu_RequestBringIntoView collapses it again once
                    // it is shown without content.
                    placeHolderInfoMu.Visibility = Visibility.Visible;

                    //SIDE EFFECT: PlaceHolderControlMu_RequestBringIntoView handles changed mu and bootloader connect
                    if (placeHolderControlMu.IsSelected)
                    {
                        placeHolderControlMu.Content = GetUserControlControlMu(e
                            .measurementUnitOrBootLoader);
                    }
                    else
                    {
                        placeHolderControlMu.Content = null;
                    }

                    placeHolderControlMu.Visibility = Visibility.Visible;
                });
            }
            else
            {
                // On detach both placeholders are only collapsed; their old content stays until
                // the next attach replaces or clears it.
                this.QueueInvoke(delegate
                {
                    placeHolderInfoMu.Visibility = Visibility.Collapsed;
                    placeHolderControlMu.Visibility = Visibility.Collapsed;
                });
            }
        }


        /// <summary>
        /// just in time UI building
        /// </summary>
        void PlaceHolderControlMu_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                // Fills the manual-control view on first display, or after MuChanged cleared it,
                // from the model's current MeasurementUnitOrBootLoader.
                if ((placeHolderControlMu.Content == null) && (this.CoreCondorSigma != null))
                {
                    placeHolderControlMu.Content = GetUserControlControlMu(this.CoreCondorSigma.MeasurementUnitOrBootLoader);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// just in time UI building
        /// </summary>
        void PlaceHolderInfoTester_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                // Builds the tester properties editor once, giving it the model, its configuration
                // image store and the rights evaluator.
                if ((placeHolderInfoTester.Content == null) && (this.CoreCondorSigma != null))
                {
                    placeHolderInfoTester.Content =
                        new UserControlEditTesterProperties(this.CoreCondorSigma, this.CoreCondorSigma.GetConfigurationImageStore(),
                            UserRightsEvaluator);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// CallerMemberName supplies the caller's name when none is passed, though every setter in
        /// this class passes its name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Moves to a stored location on a background task inside PerformAction. Both branches
        /// first read the current raw position and pass it to the move call. UseFlyHeight selects
        /// the fly-height variant, which also takes FlyHeight.
        /// </summary>
        private async Task GotoLocationAsync(PositionWithEnabledAxes targetPosition)
        {
            Utils45.LogFunctionCall(this);

            // A default-constructed CancellationToken can never be cancelled, so neither the task
            // nor PerformAction is stopped through it.
            var cancellationToken = new CancellationToken();
            await Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "GotoPosition");
                CoreCondorSigma.PerformAction(() =>
                {
                    if (UseFlyHeight)
                    {
                        var currentPosition = CoreCondorSigma.GetPositionRaw(true, true);
                        CoreCondorSigma.GotoPositionWithFlyHeight(targetPosition, currentPosition, FlyHeight, false,
                            false, MoveXYSimultanously);
                    }
                    else
                    {
                        var currentPosition = CoreCondorSigma.GetPositionRaw(true, true);
                        CoreCondorSigma.GotoPosition(targetPosition, currentPosition, MoveXYSimultanously);
                    }
                }, cancellationToken);
            }, cancellationToken).ConfigureAwait(false);
        }


        /// <summary>
        /// Callback from the notification interface this control implements. It offers a save
        /// dialog that starts in the temp folder with the name fiducialParameters. On OK it writes
        /// the three byte arrays through
        /// UserControlCameraAndFiducialRecognition.SaveFiducialParametersToFile; the x and y
        /// offsets are not written. Cancel writes nothing.
        /// </summary>
        public void FiducialParametersSaved(byte[] exposureParameters, byte[] fiducialRecognitionParameters,
            byte[] bitmapAsByteArray, double xOffset, double yOffset)
        {
            Utils45.LogFunctionCall(this);
            var start = Path.GetTempPath();
            var dlg = new SaveFileDialog
            {
                InitialDirectory = start,
                FileName = "fiducialParameters"
            };

            // Show open file dialog box
            var result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                UserControlCameraAndFiducialRecognition.SaveFiducialParametersToFile(dlg.FileName, exposureParameters,
                    fiducialRecognitionParameters, bitmapAsByteArray);
            }
        }


        /// <summary>
        /// Generic handler for buttons whose Tag holds a MethodInfo. The method is invoked on the
        /// model with no arguments, on a long-running task.
        /// </summary>
        private async void btnManualCommand_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Button button = sender as System.Windows.Controls.Button;
                var methodInfo = button.Tag as MethodInfo;
                await Task.Factory.StartNew(() =>
                        {
                            Utils45.LogStartBackgroundTask((string)null);
                            // Exceptions thrown by the invoked method arrive wrapped in
                            // TargetInvocationException and reach the catch below through the
                            // await. A button without a MethodInfo Tag fails here with a
                            // NullReferenceException, which is reported the same way.
                            methodInfo.Invoke(CoreCondorSigma, null);
                        }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                        TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Sends the profile of one joystick: its axis, zero point, dead-zone fraction and the four
        /// coefficients f3 to f0, taken from the clone stored in the button's Tag.
        /// </summary>
        private void btnSendJoystickParameters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;

                var joystickParameters = button.Tag as JoystickParameters;

                CoreCondorSigma.SendCommandJoysticksSetProfileParameters(
                    joystickParameters.JoystickAxis,
                    joystickParameters.ZeroPoint,
                    joystickParameters.DeadZoneFractionOfJoystickAxisRange,
                    joystickParameters.f3, joystickParameters.f2,
                    joystickParameters.f1, joystickParameters.f0);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// The Tag was set in motherBoard_SetLed to the module's ModuleTypes value, so it unboxes
        /// straight to the enum. The operator log line names the function and the module.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ModuleTypes moduleType = ((ModuleTypes) (sender as Button).Tag);

                Utils.OperatorLogSend(Utils.GetFunctionCallDescription(this, Utils45.GetNameOfCallingFunction()) +
                                      string.Format("({0})", moduleType));


                CoreCondorSigma.SendCommandTestEnableModule(true, moduleType);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ModuleTypes moduleType = ((ModuleTypes) (sender as Button).Tag);
                Utils.OperatorLogSend(Utils.GetFunctionCallDescription(this, Utils45.GetNameOfCallingFunction()) +
                                      string.Format("({0})", moduleType));

                CoreCondorSigma.SendCommandTestEnableModule(false, moduleType);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void btnStartSending_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandTestStartSampling();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnStopSending_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandTestStopSampling();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Runs the synchronous configuration-initialize command on a long-running task so that the
        /// UI stays responsive while it waits.
        /// </summary>
        private async void btnInitialize_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, "ConfigurationInitialize");
                        CoreCondorSigma.SendCommandConfigurationInitializeSync((byte) 0x1);
                    }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                        TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CoreCondorSigma.SendCommandConfigurationExiting();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Calls ResetRelPosition on every axis in the model's Axes collection.
        /// </summary>
        private void btn_ResetRelPositions_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            foreach (var item in CoreCondorSigma.Axes)
            {
                item.ResetRelPosition();
            }
        }

        private void btnEnableJoysticks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Enables the joysticks. The second argument stays false here and in the matching
            // disable handler.
            CoreCondorSigma.EnableJoysticks(true, false);
        }

        private void btnDisableJoysticks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            CoreCondorSigma.EnableJoysticks(false, false);
        }


        private void btnExecuteTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandTestExecuteTest(SelectedTestType);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnStartJoystickCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandJoysticksCalibrateAll(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnStopJoystickCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandJoysticksCalibrateAll(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnAirValve0Enable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.AirValveImpl.Apply(0, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnAirValve0Disable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.AirValveImpl.Apply(0, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnAirValve1Enable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.AirValveImpl.Apply(1, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnAirValve1Disable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.AirValveImpl.Apply(1, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnTestDataCommunicationToDspControl_Click(object sender, RoutedEventArgs e)
        {
        }


        private void btnTestDataCommunicationFromDspBulk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            ushort size = 17;
            try
            {
                CoreCondorSigma.SendCommandTestBulkDataFromDsp(size);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Sends a 50-byte buffer holding 0, 1, 2 … 49 as a bulk echo three times, with index 0, 1
        /// and 2. The synchronous sends run on the UI thread, and the first failure stops the
        /// remaining ones.
        /// </summary>
        private void btnTestDataCommunicationEchoBulk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            const byte amount = 50;
            try
            {
                byte[] buffer = new byte[amount];
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = ((byte) i);
                }

                for (uint index = 0; index < 3; index++)
                {
                    CoreCondorSigma.SendCommandTestBulkEchoDataSync(index, buffer);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Same pattern as the bulk echo test: the same 50-byte 0..49 buffer is sent three times,
        /// here over the control channel.
        /// </summary>
        private void btnTestDataCommunicationEchoControl_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            const byte amount = 50;
            try
            {
                byte[] buffer = new byte[amount];
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = ((byte) i);
                }

                for (uint index = 0; index < 3; index++)
                {
                    CoreCondorSigma.SendCommandTestControlEchoDataSync(index, buffer);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// Applies the entered sample frequency directly. Text that TryParse rejects is ignored
        /// without any message.
        /// </summary>
        private void btnSetSampleFrequency_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                double sollWert;
                if (double.TryParse(tbSollWertSampleFrequency.Text, out sollWert))
                {
                    CoreCondorSigma.SetSampleFrequency(sollWert);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Reads the raw position on a background task and copies x, y, z and p into the existing
        /// Location1 object. Location1 raises no change notification, so bound fields are not told
        /// about the new values.
        /// </summary>
        private async void btnGetLocation1_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(new Action(delegate
                        {
                            Utils45.LogStartBackgroundTask(this, "GetPosition");
                            var position = CoreCondorSigma.GetPositionRaw(false, true);

                            Location1.x = position.x;
                            Location1.y = position.y;
                            Location1.z = position.z;
                            Location1.p = position.p;
                        }))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// The await goes through GotoLocationAsync, so a failure there is reported by the catch
        /// here.
        /// </summary>
        private async void btnGotoLocation1_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await GotoLocationAsync(Location1).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnGetLocation2_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(new Action(delegate
                        {
                            Utils45.LogStartBackgroundTask(this, "GetPosition");
                            var position = CoreCondorSigma.GetPositionRaw(false, true);
                            Location2.x = position.x;
                            Location2.y = position.y;
                            Location2.z = position.z;
                            Location2.p = position.p;
                        }))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnGotoLocation2_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await GotoLocationAsync(Location2).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Moves relatively in XY by Distance at Speed along the entered Angle, inside
        /// PerformAction on a background task.
        /// </summary>
        private async void btnMoveRelativeByAngle_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(new Action(delegate
                        {
                            Utils45.LogStartBackgroundTask(this, "MoveRelativeXY");

                            CoreCondorSigma.PerformAction(() =>
                            {
                                CoreCondorSigma.MoveRelativeXY(Distance, Speed, Angle);
                            }, CancellationToken.None);
                        }))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Same relative XY move, but the direction is the current p position, read with
        /// GetPositionRaw(true, true) just before the move instead of the entered Angle.
        /// </summary>
        private async void btnMoveRelativeByToolAngle_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(new Action(delegate
                        {
                            Utils45.LogStartBackgroundTask(this, "MoveRelativeXY");
                            var position = CoreCondorSigma.GetPositionRaw(true, true);
                            CoreCondorSigma.PerformAction(() =>
                            {
                                CoreCondorSigma.MoveRelativeXY(Distance, Speed, position.p);
                            }, CancellationToken.None);
                        }))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// Sends Location1's x, y and z as the machine reference positions of the X, Y and Z axes,
        /// in that order; its p value is not sent.
        /// </summary>
        private async void btnSetMachineReferencePosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(new Action(delegate
                        {
                            Utils45.LogStartBackgroundTask(this, "GetPosition");
                            CoreCondorSigma.SendCommandMotionSetMachineReferencePosition(MotionAxes.X, Location1.x);
                            CoreCondorSigma.SendCommandMotionSetMachineReferencePosition(MotionAxes.Y, Location1.y);
                            CoreCondorSigma.SendCommandMotionSetMachineReferencePosition(MotionAxes.Z, Location1.z);
                        }))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSignalFilterEnable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandForceMeasurementsEnableFilter(FilteredSignal, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSignalFilterDisable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandForceMeasurementsEnableFilter(FilteredSignal, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnGetUserData_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandGenericSendEventOnce(eventGroupGeneric.UserData);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Parses the entered user data as hexadecimal, so "1A" becomes 26. A leading 0x is not
        /// accepted by AllowHexSpecifier, and that FormatException goes to HandleException.
        /// </summary>
        private void btnSetUserData_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                uint sollWert = uint.Parse(tbSollWertUserData.Text, System.Globalization.NumberStyles.AllowHexSpecifier);

                CoreCondorSigma.SendCommandGenericSetUserData(sollWert);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnCalibrationRunAllAxes_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.CoreCondorSigma.CalibrationRunAllAxes(Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Timed nulling. Both fields are parsed first, so a bad entry stops the command before
        /// anything is sent.
        /// </summary>
        private void btnNullingTimed_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                double nullingTime = double.Parse(tbNullingTime.Text);
                double maxPeakFraction = double.Parse(tbMaxPeakFraction.Text);
                // TimedNullingFraction is reset to 0.0 before each nulling command here, in
                // btnNulling_Click and in btnUndoNulling_Click.
                CoreCondorSigma.TimedNullingFraction = 0.0;
                CoreCondorSigma.SendCommandADCNullSensorTimed(nullingTime, maxPeakFraction);
            }
            catch (FormatException ex)
            {
                // A FormatException is reported as a FloatingPointFormatCultureException that
                // quotes both entered texts, since either parse could have failed.
                Utils.ReportError(
                    new FloatingPointFormatCultureException(string.Format(
                            "Cannot accept '{0}' as 'nulling time' or '{1}' as 'max peak fraction'", tbNullingTime.Text,
                            tbMaxPeakFraction.Text),
                        ex));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnNulling_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.TimedNullingFraction = 0.0;
                CoreCondorSigma.SendCommandADCNullSensor();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnUndoNulling_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.TimedNullingFraction = 0.0;
                CoreCondorSigma.SendCommandADCUndoNullSensor();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void btnUpdateTemperatures_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            UpdateTemperaturesSafe();
        }

        /// <summary>
        /// Updates the Sigma firmware inside a modal wait window. The validity section is disabled
        /// for the duration and re-enabled in the finally block once doAction returns.
        /// </summary>
        private void btnUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            uiElementFirmwareValidity.IsEnabled = false;

            // The check box is read into a local before doAction, so the delegate uses a plain
            // bool rather than the control.
            bool updateManually = cbUpdateManually.IsChecked == true;

            try
            {
                var window = Window.GetWindow(this);
                var windowModalPleaseWait = new WindowModalPleaseWait(window,
                    WELRORA.CoreCondorSigma.Resources.Please_wait_until_the_firmware_has_been_transferred_to_the_Sigma);

                windowModalPleaseWait.doAction(delegate
                {
                    Utils45.LogStartBackgroundTask(this, "Send Sigma firmware image");
                    try
                    {
                        // Manual mode flashes the image chosen in
                        // Settings.LastLocationDspFirmwareImage to ImageLocationToFlash. It then
                        // tells the operator to power-cycle the Sigma, with the wait window as the
                        // message box owner. Otherwise the model's UpdateFirmware performs the
                        // whole update.
                        if (updateManually)
                        {
                            CoreCondorSigma.FlashDspFirmwareImage(
                                this.ImageLocationToFlash,
                                Settings.Default.LastLocationDspFirmwareImage);
                            var stringBuilder = new StringBuilder();
                            stringBuilder.AppendLine(string.Format("'{0}' has been flashed.", Path.GetFileName(Settings
                                .Default.LastLocationDspFirmwareImage)));
                            stringBuilder.AppendLine(WELRORA.CoreCondorSigma.Resources.Please_power_cycle_the_Sigma);
                            stringBuilder.AppendLine(
                                "(If it were not in manual mode ('factory mode'), the application would now shutdown as well)");
                            Utils.MessageBoxImpl.MessageBoxShow(windowModalPleaseWait,
                                stringBuilder.ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                MessageBoxResult.OK);
                        }
                        else
                        {
                            this.CoreCondorSigma.UpdateFirmware(windowModalPleaseWait);
                        }
                    }
                    catch (FlashException ex1)
                    {
                        Utils.ReportError(ex1);
                    }
                    catch (TimeoutException ex3)
                    {
                        // A timeout is reported as a CoreCondorSigmaException with
                        // ApplicationErrors.TimeoutWhileFlashing, keeping the timeout as inner
                        // exception. FlashException is reported as it is, and other exceptions go
                        // to HandleException.
                        Utils.ReportError(new CoreCondorSigmaException(
                            "Timeout while flashing Sigma firmware",
                            ApplicationErrors.TimeoutWhileFlashing, ex3));
                    }

                    catch (Exception ex2)
                    {
                        Utils.HandleException(ex2);
                    }
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // Re-enables the validity section whatever happened in the update.
                uiElementFirmwareValidity.IsEnabled = true;
            }
        }


        /// <summary>
        /// Stores the chosen firmware image path in Settings, where the bound location field shows
        /// it and the manual flash path reads it. It is written to disk when settings are next
        /// saved, at the latest on shutdown.
        /// </summary>
        private void btnBrowseLocationDspFirmwareImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "Binary image file (*.bin)|*.bin|All files (*.*)|*.*"; // Filter files by extension
                dlg.FilterIndex = 0; // Default file extension
                dlg.InitialDirectory = this.CoreCondorSigma.firmwareDir; // Default directory

                // Show open file dialog box
                bool? result = dlg.ShowDialog();

                // Process open file dialog box results 
                if (result == true)
                {
                    // Open document 
                    Settings.Default.LastLocationDspFirmwareImage = dlg.FileName;
                }
            }

            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Visits twelve fixed positions in order with the same speed on all three axes, all on one
        /// long-running task.
        /// </summary>
        private async void btnRunTestWithMultipleAxes_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var stepJump = 0.020;
                var velocity = new Velocity
                {
                    x = stepJump,
                    y = stepJump,
                    z = stepJump
                };

                var centerX = 0.084;
                var centerY = 0.042;
                var centerZ = 0.042;

                var stepSize = 0.002;
                var stepSizeY = 0.002;
                var stepSizeZ = 0.002;


                // All corners lie 0.002 from the centre (0.084, 0.042, 0.042) on each axis. The
                // path circles the lower XY square, then moves and rises in Z along the low-Y
                // edge, returns, and finishes with moves along Y and Z at the low-X edge.
                var targetPositions = new[]
                {
                    new Position
                    {
                        // First target: x = 0.084 − 0.002 = 0.082, y = 0.042 − 0.002 = 0.040, z =
                        // 0.040. The second changes only x, to 0.084 + 0.002 = 0.086.
                        x = centerX - stepSize,
                        y = centerY - stepSizeY,
                        z = centerZ - stepSizeZ
                    },
                    new Position
                    {
                        x = centerX + stepSize,
                        y = centerY - stepSizeY,
                        z = centerZ - stepSizeZ
                    },
                    new Position
                    {
                        x = centerX + stepSize,
                        y = centerY + stepSizeY,
                        z = centerZ - stepSizeZ
                    },
                    new Position
                    {
                        x = centerX - stepSize,
                        y = centerY + stepSizeY,
                        z = centerZ - stepSizeZ
                    },
                    new Position
                    {
                        x = centerX - stepSize,
                        y = centerY - stepSizeY,
                        z = centerZ - stepSizeZ
                    },
                    new Position
                    {
                        x = centerX + stepSize,
                        y = centerY - stepSizeY,
                        z = centerZ - stepSizeZ
                    },
                    new Position
                    {
                        x = centerX + stepSize,
                        y = centerY - stepSizeY,
                        z = centerZ + stepSizeZ
                    },
                    new Position
                    {
                        x = centerX - stepSize,
                        y = centerY - stepSizeY,
                        z = centerZ + stepSizeZ
                    },
                    new Position
                    {
                        x = centerX - stepSize,
                        y = centerY - stepSizeY,
                        z = centerZ - stepSizeZ
                    },
                    new Position
                    {
                        x = centerX - stepSize,
                        y = centerY + stepSizeY,
                        z = centerZ - stepSizeZ
                    },
                    new Position
                    {
                        x = centerX - stepSize,
                        y = centerY + stepSizeY,
                        z = centerZ + stepSizeZ
                    },
                    new Position
                    {
                        x = centerX - stepSize,
                        y = centerY - stepSizeY,
                        z = centerZ + stepSizeZ
                    },
                };
                // GotoPosition runs for each target in array order; an exception stops the
                // remaining moves and is reported through the await.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Move stages");

                    foreach (var targetPosition in targetPositions)
                    {
                        this.CoreCondorSigma.GotoPosition(targetPosition, velocity);
                    }
                }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Refreshes the model's validity properties off the UI thread, then resumes on the UI
        /// thread (ConfigureAwait(true)) to re-evaluate the firmware button from the new values.
        /// </summary>
        private async void btnUpdateValidity_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(delegate
                        {
                            Utils45.LogStartBackgroundTask(this, "Updating validity of dsp images");
                            this.CoreCondorSigma.UpdateValidityProperties();
                        })
                    .ConfigureAwait(true);

                EvaluateUpdateFirmwareButtons();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Stores the tester configuration on a background task. This is the step the Unloaded
        /// warning reminds the operator about.
        /// </summary>
        private async void btnStoreConfiguration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(delegate
                {
                    Utils45.LogStartBackgroundTask(this, "Store tester configuration");
                    this.CoreCondorSigma.StoreConfiguration();
                })
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void btnEnableAxis_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnDisableAxis_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Sends the enable state and threshold together. Unparsable threshold text sends nothing,
        /// including the enable state.
        /// </summary>
        private void btnSetEnableLiftDetection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                bool enable = cbEnableLiftDetection.IsChecked == true;

                double thresholdLiftDetection;
                if (double.TryParse(tbThresholdLiftDetection.Text, out thresholdLiftDetection))
                {
                    CoreCondorSigma.SendCommandForceMeasurementsEnableLiftDetection(enable, thresholdLiftDetection);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void btnSetPidParametersNonDestructivePid_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendForceMeasurementsNonDestructivePidSetParams();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Sends the force target, the enable flag, the one-shot flag and timeToReachTarget derived
        /// from the two entered values.
        /// </summary>
        private void btnEnableNonDestructivePid_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                bool enable = cbEnableNonDestructivePid.IsChecked == true;

                double forceSet = double.Parse(tbForceTarget.Text);
                double forceMargin = double.Parse(tbForceMargin.Text);

                // A zero margin is rejected before the division below.
                if (forceMargin == 0.0)
                {
                    throw new ArgumentOutOfRangeException("Force margin cannot be 0");
                }

                // The division ratio: force target 2.0 with margin 0.5 gives 4.0.
                double timeToReachTarget = forceSet / forceMargin;

                bool oneShot = cbOneShot.IsChecked == true;


                CoreCondorSigma.SendEnableNonDestructivePid(enable, forceSet, timeToReachTarget, oneShot);
            }
            catch (FormatException ex)
            {
                Utils.ReportError(
                    new FloatingPointFormatCultureException(
                        string.Format("Cannot accept '{0}' as force target", this.tbForceTarget.Text), ex));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Overwrites the Sigma, measurement unit and sensor configuration with simulation defaults
        /// after a Yes/No confirmation that defaults to No.
        /// </summary>
        private void btnInitializeSimulator_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);


            // An existing serial number is only traced; it does not stop the confirmation or the
            // initialization that follows.
            if (!String.IsNullOrEmpty(this.CoreCondorSigma.SerialNumber))
            {
                Trace.WriteLine(string.Format("The signame 'serial number = '{0}', thus already initialized",
                    this.CoreCondorSigma.SerialNumber));
            }

            const string message =
                "If you proceed the configuration of the Sigma, measurement unit and all sensors will be overwritten.\r\nThis is usually only suitable for initializing a simulator.\r\nProceed?";
            var owner = Window.GetWindow(this);

            var result = Utils.MessageBoxImpl.MessageBoxShow(owner, message,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (result == MessageBoxResult.Yes)
            {
                var task = "Initializing simulator";
                var windowModalPleaseWait = new WindowModalPleaseWait(owner, task);
                // The initialization runs inside the modal wait window, logged under the same task
                // text shown in it.
                windowModalPleaseWait.doAction(delegate
                {
                    Utils45.LogStartBackgroundTask(this, task);
                    this.CoreCondorSigma.InitializeSigmaWithDefaultsForSimulation();
                });
            }
        }


        /// <summary>
        /// Mirrors the check box state into the model's LogPidEvents; an indeterminate state counts
        /// as off.
        /// </summary>
        private void cbSubscribePidEvents_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                bool activate = (sender as CheckBox).IsChecked == true;

                CoreCondorSigma.LogPidEvents = activate;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens the model's PID event file with the program registered for its extension.
        /// </summary>
        private void btnViewPidEvents_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                Utils.LaunchByExtension(this.CoreCondorSigma.pathPidEvents, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnRebootDsp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandConfigurationRebootDsp();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Homes repeatedly until the token source is cancelled, wrapped in WrapAroundJoyStick. The
        /// source is given to the model through Register and removed through Unregister in the
        /// finally block, before the using statement disposes it.
        /// </summary>
        private async void btnDurationTestHoming_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            using (var cts = new CancellationTokenSource())
            {
                try
                {
                    this.CoreCondorSigma.Register(cts);
                    // The task starts with cts.Token, so a cancellation before it runs ends the
                    // await with an exception, which the catch below reports.
                    await Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Duration test homing");

                        this.CoreCondorSigma.WrapAroundJoyStick(
                            () =>
                            {
                                var counter = 0;
                                // The counter is incremented before it is traced, so the first
                                // pass reports 1. Cancellation is checked only between homing
                                // runs, while PerformHomingAction itself also receives the token.
                                while (!cts.IsCancellationRequested)
                                {
                                    Trace.WriteLine(string.Format("Homing for the {0}-th time", ++counter));
                                    this.CoreCondorSigma.PerformHomingAction(cts.Token, true, false);
                                }
                            }, true, true);
                    }, cts.Token, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                        TaskScheduler.Default).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    this.CoreCondorSigma.Unregister(cts);
                }
            }
        }


        /// <summary>
        /// References the axis at LinearAxes[2] again and again until the model reports
        /// AbortInProgress. The list needs at least three entries.
        /// </summary>
        private async void btnDurationTestReferencing_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Duration test referencing");

                        var counter = 0;
                        while (!this.CoreCondorSigma.AbortInProgress)
                        {
                            counter++;
                            // The array holds a single axis. The abort check inside the loop makes
                            // it skip the remaining axes once an abort starts, and the while
                            // condition then ends the test.
                            var linaerAxes = new[]
                            {
                                this.CoreCondorSigma.LinearAxes[2]
                            };
                            foreach (var linearAxis in linaerAxes)
                            {
                                if (this.CoreCondorSigma.AbortInProgress)
                                    continue;
                                Utils.ReportProgress(string.Format("Referencing {0}-axis for the {1}-th time",
                                    linearAxis.Name, counter));
                                this.CoreCondorSigma.ReferenceAxis(linearAxis);
                            }
                        }
                    }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnDurationTestPositioning_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Duration test positioning");
                    }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Calls the model's SetLowerlimit on a task so the click returns at once.
        /// btnResetJoystickLowerLimit_Click undoes it with ClearLowerLimit.
        /// </summary>
        private async void btnSetJoystickLowerLimitToCurrentPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask("Set lower limit");
                    CoreCondorSigma.SetLowerlimit();
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnResetJoystickLowerLimit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.ClearLowerLimit();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnTriggerUsbDisconnectInterrupt_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandGenericEnableUsb(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The standby current is parsed and sent to all three stages before the working current is
        /// parsed. A bad working value therefore still leaves the new standby current applied.
        /// </summary>
        private void btnSendMotorCurrent_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                double stanbyMotorCurrent = double.Parse(tbCurrentWhenStandby.Text);

                CoreCondorSigma.SendCommandMotionSetStandbyMotorCurrentStages(stanbyMotorCurrent, stanbyMotorCurrent,
                    stanbyMotorCurrent);


                double workingMotorCurrent = double.Parse(tbCurrentWhenWorking.Text);

                CoreCondorSigma.SendCommandMotionSetMotorCurrentStages(workingMotorCurrent, workingMotorCurrent,
                    workingMotorCurrent);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// Reads the currently active sensor assembly and sends its sensor-specific data to the
        /// DSP, both inside the background task.
        /// </summary>
        private async void btnSendSensorSpecificInformationToDsp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(new Action(delegate
                {
                    Utils45.LogStartBackgroundTask(this);

                    var sensorAssembly = this.CoreCondorSigma.CurrentlyActiveSensorAssembly;

                    this.CoreCondorSigma.SendSensorSpecificDataToDsp(sensorAssembly, true);
                })).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The dialog opens in the machine parameters' XY table map folder. The chosen path goes
        /// through the notifying PathXYTableMapData setter.
        /// </summary>
        private void btnBrowseLocationXYTableMapFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();


                dlg.Filter = "XY table map (*.xml)|*.xml|All files (*.*)|*.*"; // Filter files by extension
                dlg.FilterIndex = 0; // Default file extension
                dlg.InitialDirectory = this.CoreCondorSigma.MachineParameters.XYTableMapDataDir; // Default directory

                // Show open file dialog box
                bool? result = dlg.ShowDialog();

                // Process open file dialog box results 
                if (result == true)
                {
                    // Open document 
                    PathXYTableMapData = dlg.FileName;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Sends the map values from PathXYTableMapData on a background task, as the path stands at
        /// the moment of the click.
        /// </summary>
        private async void btnSendXYTableMapValues_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Sending xy table map values");

                    this.CoreCondorSigma.SendXYTableMapValues(PathXYTableMapData);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// With multiple XY table maps, the extended command also carries
        /// SelectedXYTableMapDataStagePosition; otherwise the single-map command is used.
        /// </summary>
        private void btnEnableXYTableMap_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (CoreCondorSigma.UseMultipleXYTableMapValues)
                {
                    CoreCondorSigma.SendCommandMotionEnableXYTableMapEx(true, SelectedXYTableMapDataStagePosition);
                }
                else
                {
                    CoreCondorSigma.SendCommandMotionEnableXYTableMap(true);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Disabling always uses the single-map command, whichever command enabled the map.
        /// </summary>
        private void btnDisableXYTableMap_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandMotionEnableXYTableMap(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens a non-modal window with the wafer loader's parameters in a collapsed expander and
        /// the wafer-related tester controls below. Without a wafer loader the null-conditional
        /// leaves the expander empty.
        /// </summary>
        private void btnDisplayWaferRelatedControls_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var uiElements = new UIElement[]
                {
                    new Expander
                    {
                        Background = Utils.HalfTransparent,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Header = "Wafer loader configuration parameters",
                        Margin = new Thickness(3),
                        Content = CoreCondorSigma.WaferLoader?.GetUIElementManualControl(UserRightsEvaluator),
                        IsExpanded = false
                    },
                    new GroupBox
                    {
                        Background = Utils.HalfTransparent,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Header = "Wafer related state and control",
                        Margin = new Thickness(3),
                        Content = new UserControlWaferLoaderRelatedTesterControls(CoreCondorSigma)
                    }
                };

                // Elements are added in array order, so the parameters expander sits above the
                // state and control group.
                var stackPanel = new StackPanel();

                foreach (var uiElement in uiElements)
                {
                    stackPanel.Children.Add(uiElement);
                }


                // Show, not ShowDialog, so the operator can keep using this screen while the
                // window is open.
                Utils.GetSimpleWindowClose("Wafer table and wafer loader", stackPanel, Window.GetWindow(this), true)
                    .Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void btnDisplayLeadframeLoaderRelatedControls_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Utils.GetSimpleWindowClose("Leadframe loader and indexer",
                    new UserControlLeadframeLoaderAndIndexer(CoreCondorSigma, UserRightsEvaluator),
                    Window.GetWindow(this), true)
                    .Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The model may return null for the map recording view, in which case no window is opened.
        /// </summary>
        private void btnRecordMaps_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                UIElement mapGraphs = CoreCondorSigma.GetUserControlXYTableMap(this, UserRightsEvaluator, SelectedXYTableMapDataStagePosition);

                // Opened non-modal, with the final argument false where the wafer and leadframe
                // windows pass true.
                if (mapGraphs != null)
                {
                    Utils.GetSimpleWindowClose("XY table map recording", mapGraphs, Window.GetWindow(this),false)
                        .Show();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Sends the opposite of the model's current SafetySwitch1CausesAbort, so each click
        /// toggles whether switch 1 aborts. Switches 2 and 3 below follow the same pattern.
        /// </summary>
        private void btnSafetySwitch1CausesAbort_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandGenericEnableSafetySwitch((byte) 1,
                    !CoreCondorSigma.SafetySwitch1CausesAbort);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSafetySwitch2CausesAbort_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandGenericEnableSafetySwitch((byte) 2,
                    !CoreCondorSigma.SafetySwitch2CausesAbort);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSafetySwitch3CausesAbort_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                CoreCondorSigma.SendCommandGenericEnableSafetySwitch((byte) 3,
                    !CoreCondorSigma.SafetySwitch3CausesAbort);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void tabControlServiceScreen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// Sends the p, i and d gains of this control's PIDParameters copy, with the fixed fourth
        /// value 1e12.
        /// </summary>
        private void btnPidParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                CoreCondorSigma.SendCommandMotionSetPidParams(MotionPidParameters.pGain, MotionPidParameters.iGain,
                    MotionPidParameters.dGain, 1e12);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
