/*
 * Shows a sensor assembly with sensor and tool summaries, and opens modal dialogs to edit sensor
 * and tool properties, run a simple calibration, and edit or calibrate the ADC front end. The full
 * constructor stores the hardware and image-store services, binds the control to itself and the
 * inner element to the assembly, and hooks the config programming control. It then calls
 * EvaluateUI, which rebuilds both summaries and refreshes SensorPropertiesSpecified; each config
 * change runs it again. IsSelected decides whether the front-end editor gets the live services,
 * wrapped in CalibrateForceSensorFE's set-up and tear-down. Menu handlers swap the sensor or tool
 * for a converted instance.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using WELRORA.CondorSigma;
using WELRORA.CondorSigmaSensor;
using WELRORA.FrontEnd;
using WELRORA.ImageStoreImpl;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;


namespace WELRORA.SensorAssemblies
{
    /// <summary>
    /// Interaction logic for UserControlSensorAssemblyInfo.xaml
    /// </summary>
    partial class UserControlSensorAssemblyInfo : UserControlNotifyPropertyChanged
    {
        #region Attributes

        /// <summary>
        /// Set once by the full constructor; with the parameterless constructor this field and the
        /// service fields below stay null.
        /// </summary>
        private ImageStoreForSensorAssembly imageStoreForSensorAssembly = null;

        /// <summary>
        /// Used for the simple calibration screen, and also for preparing the stages during
        /// front-end calibration when it implements ILinearMoveApi.
        /// </summary>
        private ISensorController sensorController = null;

        private IFrontEndCommunicator frontEndCommunicator = null;

        private IForceReader forceReader = null;

        private IApplyLoadProvider applyLoadProvider = null;

        /// <summary>
        /// The constructor reads SensorDir from it for the config control, so the full constructor
        /// needs it non-null. It is also passed on to the sensor editor and the front-end editor.
        /// </summary>
        private IMachineParametersSensorsWithFilters machineParametersSensorsWithFilters = null;

        #endregion Attributes


        #region Properties

        private IUserRightsEvaluator _userRightsEvaluator = null;
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            private set
            {
                if (this._userRightsEvaluator != value)
                {
                    this._userRightsEvaluator = value;
                    this.OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }


        /// <summary>
        /// Assigned near the end of the full constructor, after the config control is wired.
        /// EvaluateUI and every handler read it.
        /// </summary>
        public SensorAssembly SensorAssembly { get; private set; }


        /// <summary>
        /// Only the full constructor sets it. When true, the front-end button runs the calibration
        /// sequence and the editor gets the communicator, force reader and load provider. When
        /// false, those three are passed as null.
        /// </summary>
        private bool _isSelected = false;
        /// <summary>
        /// Mutually exclusive configuration management
        /// The configuration has to set by MachineParameters
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            private set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }


        /// <summary>
        /// Helper field for xaml bindings for Menu and Buttons
        /// </summary>
        public bool SensorPropertiesSpecified
        {
            get
            {
                // False when there is no assembly or no sensor. This property has no setter, so
                // EvaluateUI raises its change notification instead.
                if (this.SensorAssembly == null ||  this.SensorAssembly.Sensor == null)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion Properties


        #region Construction/Initialization

        public UserControlSensorAssemblyInfo()
            : base()
        {
            this.InitializeComponent();

            // Context objects (like a context menu) are not in the visual tree, but need a way to "look up"
            // GUI components through the name- the name scope mechanism provides that means.
            NameScope.SetNameScope(
                 this.contextMenuChangeSensorAndTool,
                 NameScope.GetNameScope(this));
        }


        public UserControlSensorAssemblyInfo(SensorAssembly sensorAssembly,
            ImageStoreForSensorAssembly imageStoreForSensorAssembly,
            ISensorController sensorController,
            IFrontEndCommunicator frontEndCommunicator,
            IForceReader forceReader,
            IApplyLoadProvider applyLoadProvider,
            bool isSelected,
            IUserRightsEvaluator userRightsEvaluator,
            IMachineParametersSensorsWithFilters machineParametersSensorsWithFilters)
            : this()
        {
            // Bindings on this control resolve against its own properties, such as IsSelected and
            // SensorPropertiesSpecified. The inner assembly element is bound to the assembly
            // itself.
            this.DataContext = this;
            this.uiElementSensorAssembly.DataContext = sensorAssembly;

            this.imageStoreForSensorAssembly = imageStoreForSensorAssembly;
            this.sensorController = sensorController;
            this.frontEndCommunicator = frontEndCommunicator;
            this.forceReader = forceReader;
            this.applyLoadProvider = applyLoadProvider;
            this.IsSelected = isSelected;
            this.UserRightsEvaluator = userRightsEvaluator;

            this.machineParametersSensorsWithFilters = machineParametersSensorsWithFilters;

            // The assembly and store are copied into locals because SetObjectAndStore takes them
            // by ref. Any reassignment it makes lands in these locals, not in the fields or the
            // SensorAssembly property.
            IXmlSerializableConfiguration configuration = sensorAssembly;
            WELRORA.ImageStoreImpl.ImageStoreImpl imageStore = imageStoreForSensorAssembly;
            this.userControlProgramSensorConfig.SetObjectAndStore(
                ref configuration,
                ref imageStore,
                "XML EEProm dump file (*.xml)|*.xml",
                this.machineParametersSensorsWithFilters.SensorDir);
            // Each config change queues EvaluateUI, so the summary views follow the reprogrammed
            // assembly.
            this.userControlProgramSensorConfig.ConfigHasChanged +=
                this.UserControlProgramSensorConfig_ConfigHasChanged;

            // Must be set before EvaluateUI runs, because EvaluateUI reads the sensor and tool
            // from this property to build the summaries.
            this.SensorAssembly = sensorAssembly;

            this.EvaluateUI();
        }

        #endregion Construction/Initialization


        #region Events

        private void btnEditSensorAssembly_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnEditSensorAssembly_Click");

            try
            {
                var sensor = this.SensorAssembly.Sensor;

                if (sensor != null)
                {
                    // Connect sensor and tool views

                    var panel = new StackPanel();
                    // Builds a TextBlock style based on the window's own TextBlock style, adding a
                    // margin of 3 and a width of 140. Registered in the panel's resources under
                    // the TextBlock type, it applies implicitly to every TextBlock inside the
                    // sensor and tool views of this dialog.
                    var style = Window.GetWindow(this).FindResource(typeof(TextBlock)) as Style;
                    var textBlockStyle = new Style(typeof(TextBlock), style);
                    textBlockStyle.Setters.Add(new Setter(MarginProperty, new Thickness(3)));
                    textBlockStyle.Setters.Add(new Setter(WidthProperty, 140.0));
                    panel.Resources.Add(typeof(TextBlock), textBlockStyle);

                    SolidColorBrush aBrush = Brushes.Black;
                    Thickness outerBorder = new Thickness(1);
                    Thickness aMargin = new Thickness(3);

                    var uiSensor = sensor.GetUIElementSensorEditProperties(this.UserRightsEvaluator, 
                        this.machineParametersSensorsWithFilters);
                    panel.Children.Add(new GroupBox
                    {
                        Content = uiSensor,
                        Header = "Sensor",
                        Margin = aMargin,
                        BorderBrush = aBrush,
                        BorderThickness = outerBorder,
                    });

                    // The tool group is added only when a tool exists; an assembly without a tool
                    // gives a dialog with the sensor group alone.
                    var tool = this.SensorAssembly.Tool;

                    if (tool != null)
                    {
                        panel.Children.Add(new GroupBox
                        {
                            Content = tool.UserControlToolEditProperties,
                            Header = "Tool",
                            Margin = aMargin,
                            BorderBrush = aBrush,
                            BorderThickness = outerBorder,
                        });
                    }

                    // Example: a sensor named S1 with serial number 42 gives "Properties of 'S1',
                    // serial number '42'". ShowDialog blocks until the window closes. Afterwards
                    // the assembly is marked dirty whether or not anything was edited.
                    Utils.GetSimpleWindowClose(
                        string.Format("Properties of '{0}', serial number '{1}'", sensor.Name, sensor.SerialNumber),
                        panel,
                        Window.GetWindow(this),
                        true)
                        .ShowDialog();

                    // Configuration changed
                    this.SensorAssembly.IsDirty = true;
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private void btnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnCalibrate_Click");

            try
            {
                var sensor = this.SensorAssembly.Sensor;

                if (sensor != null)
                {
                    // The calibration screen works through the sensor controller. Nothing opens
                    // when the assembly has no sensor.
                    UIElement child = sensor.GetUIElementSimpleCalibrationScreen(this.sensorController);
                    Utils.GetSimpleWindowClose("Simple calibration", child, Window.GetWindow(this), true).ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private void btnEditFE_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnEditFE_Click");

            try
            {
                if (this.SensorAssembly != null)
                {
                    var sensor = this.SensorAssembly.Sensor;
                    var adcFrontEndEeprom = this.SensorAssembly.FrontEndEeprom;

                    // A selected assembly goes through the calibration sequence, which opens the
                    // same editor between set-up and tear-down. An unselected one opens the editor
                    // directly.
                    if (this.IsSelected)
                    {
                        // CalibrateForceSensorFE is async void and is not awaited, so this handler
                        // returns at its first await. Exceptions inside its background tasks are
                        // caught there, not by this try block.
                        this.CalibrateForceSensorFE(sensor, adcFrontEndEeprom);
                    }
                    else
                    {
                        this.EditForceSensorFE(sensor, adcFrontEndEeprom);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        /// <summary>
        /// Does nothing when the eeprom is null. Otherwise it runs three steps in order. First, on
        /// a worker thread, it disables overload protection, clamps the tool, and prepares the
        /// stages up to the assembly's MaxValue on one axis. Second, it shows the front-end editor
        /// on the UI thread. Third, on a worker thread, it resets the stages and re-enables
        /// overload protection.
        /// </summary>
        private async void CalibrateForceSensorFE(ISensor sensor, ADCFrontEndEeprom eeprom)
        {
            Utils45.LogFunctionCall(this, "CalibrateForceSensorFE");

            // Null when the controller does not implement ILinearMoveApi. Then the stage
            // preparation and reset are skipped, but overload protection and clamping still run.
            ILinearMoveApi controllerAsLinearMoveApi = this.sensorController as ILinearMoveApi;

            if (eeprom != null)
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this,
                        "Enable calibration mode for FrontEnd calibration",
                        "CalibrateForceSensorFE");
                    try
                    {
                        this.sensorController.DisableSensorOverloadProtection(true);
                        this.sensorController.ClampTool(true);

                        if (controllerAsLinearMoveApi != null)
                        {
                            controllerAsLinearMoveApi.PrepareStages(
                                this.SensorAssembly.MaxValue,
                                new System.Collections.Generic.List<LinearAxis>
                                {
                                    NaiveSensorToAxisMappingForFECalibration(sensor)
                                },
                                false);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // An exception here is handled and the sequence goes on, so the editor
                        // still opens and the tear-down still runs.
                        Utils.HandleException(ex, false);
                    }
                })
                .ConfigureAwait(continueOnCapturedContext: false);

                // After ConfigureAwait(false) this continuation can run on a thread-pool thread.
                // The editor creates UI elements and a window, so it is opened through the
                // dispatcher.
                TaskServices.PerformInvokeDispatcherAction(() => this.EditForceSensorFE(sensor, eeprom),
                    "CalibrateForceSensorFE", true);

                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this,
                        "Disable calibration mode for FrontEnd calibration",
                        "CalibrateForceSensorFE");
                    try
                    {
                        if (controllerAsLinearMoveApi != null)
                        {
                            // A limit of 0 with a null axis list takes back the stage preparation
                            // made before the editor opened.
                            controllerAsLinearMoveApi.PrepareStages(0, null, false);
                        }

                        this.sensorController.DisableSensorOverloadProtection(false);
                    }
                    catch (System.Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                })
                .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private void miChangeSensor2PullSensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miChangeSensor2PullSensor_Click");

            try
            {
                // The value returned by Convert replaces the current sensor in the assembly.
                this.SensorAssembly.Sensor = PullSensor.Convert(this.SensorAssembly.Sensor);
            }
            catch (CopyCtorDoesNotImplementDeepCopy)
            {
                //this notification is not optimal, because schow up in a propmpt, about 
                //the error in implementation.
                //Each Condor class should have copy constructor (deep copy - not shallow copy!)
                //But current implementation need not to be changed - only this message
                //will be irritating the users.
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private void miChangeSensor2ShearSensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miChangeSensor2ShearSensor_Click");

            try
            {
                this.SensorAssembly.Sensor = ShearSensor.Convert(this.SensorAssembly.Sensor);
            }
            catch (CopyCtorDoesNotImplementDeepCopy)
            {
                //this notification is not optimal, because schow up in a propmpt, about 
                //the error in implementation.
                //Each Condor class should have copy constructor (deep copy - not shallow copy!)
                //But current implementation need not to be changed - only this message
                //will be irritating the users.
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private void miChangeSensor2RotatingShearSensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miChangeSensor2RotatingShearSensor_Click");

            try
            {
                this.SensorAssembly.Sensor = RotatingShearSensor.Convert(this.SensorAssembly.Sensor);
            }
            catch (CopyCtorDoesNotImplementDeepCopy)
            {
                //this notification is not optimal, because schow up in a propmpt, about 
                //the error in implementation.
                //Each Condor class should have copy constructor (deep copy - not shallow copy!)
                //But current implementation need not to be changed - only this message
                //will be irritating the users.
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private void miChangeTool2BaseTool_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miChangeTool2BaseTool_Click");

            try
            {
                // The current tool is cast with as, so a tool that is not a BaseTool reaches the
                // constructor as null.
                this.SensorAssembly.Tool = new BaseTool(this.SensorAssembly.Tool as BaseTool);
            }
            catch (CopyCtorDoesNotImplementDeepCopy)
            {
                //this notification is not optimal, because schow up in a propmpt, about 
                //the error in implementation.
                //Each Condor class should have copy constructor (deep copy - not shallow copy!)
                //But current implementation need not to be changed - only this message
                //will be irritating the users.
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private void miChangeTool2ToolWithTweezer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miChangeTool2ToolWithTweezer_Click");

            try
            {
                // Unlike the other menu handlers, this one has no CopyCtorDoesNotImplementDeepCopy
                // catch, so that exception would go to the shared handler.
                this.SensorAssembly.Tool = new ToolWithTweezerInfo(this.SensorAssembly.Tool as BaseTool);
            }
            catch (System.Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private void UserControlProgramSensorConfig_ConfigHasChanged(object sender, ConfigHasChangedEventArgs e)
        {
            // The refresh is queued through QueueInvoke rather than run inside the event raise.
            // Its exceptions are handled inside the queued action, since they would not reach the
            // code that raised the event.
            WpfControlExtensions.QueueInvoke(new Action(() =>
            {
                try
                {
                    this.EvaluateUI();
                }
                catch (System.Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }));
        }


        #endregion Events


        #region Functions

        /// <summary>
        /// Edit front end
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="eeprom"></param>
        private void EditForceSensorFE(ISensor sensor, ADCFrontEndEeprom eeprom)
        {
            // Without a sensor the extra gain defaults to 1. The same gain feeds both the factory
            // default eeprom and the editor parameters.
            double sensorXtraGain = sensor != null ? sensor.XTraGain : 1;
            ADCFrontEndEeprom factoryDefaultEeprom =
                SensorAssembly.GetDefaultADCFrontEndEeprom(4.096, sensorXtraGain);

            // Fixed editor parameters: 2.0 for VzeroLoadSollwert and 3.6 for VfullLoadSollwertPos,
            // plus the sensor's extra gain.
            FrontEndEditorParameters adcParameter = new FrontEndEditorParameters
            {
                VzeroLoadSollwert = 2.0,
                VfullLoadSollwertPos = 3.6,
                XtraGain = sensorXtraGain,
            };
            
            UIElement child;

            // Only a selected assembly gives the editor the front-end communicator, force reader
            // and load provider. Otherwise those are null, and the editor gets only the store, the
            // assembly, the machine parameters and the editor parameters.
            if (this.IsSelected)
            {
                child = eeprom.GetUIElementADCFrontEnd(
                    factoryDefaultEeprom,
                    this.frontEndCommunicator,
                    this.imageStoreForSensorAssembly,
                    this.forceReader,
                    this.applyLoadProvider, 
                    this.SensorAssembly, 
                    this.machineParametersSensorsWithFilters, 
                    adcParameter);
            }
            else
            {
                child = eeprom.GetUIElementADCFrontEnd(
                    factoryDefaultEeprom,
                    null,
                    this.imageStoreForSensorAssembly,  
                    null, 
                    null, 
                    this.SensorAssembly, 
                    this.machineParametersSensorsWithFilters, 
                    adcParameter);
            }

            // Example: assembly A1 with sensor serial 42 gives "Frontend of sensor named 'A1' with
            // serial no '42'". Without a sensor the serial part is left off.
            string title = string.Format("Frontend of sensor named '{0}'", this.SensorAssembly.Name);
            if (sensor != null)
            {
                title += string.Format(" with serial no '{0}'", sensor.SerialNumber);
            }
            Utils.GetSimpleWindowClose(title,
                                       child,
                                       Window.GetWindow(this),
                                       true).ShowDialog();

            // Runs only after the modal dialog has closed, and disposes the editor only if it
            // implements IDisposable.
            Utils.SafeDispose(child as IDisposable);
        }


        private void EvaluateUI()
        {
            // The null-conditional reads let this run with no assembly. A missing sensor or tool
            // sets its placeholder to null, clearing the view shown before.
            ISensor sensor = this.SensorAssembly?.Sensor;
            ITool tool = this.SensorAssembly?.Tool;

            // Both summary views use DisplayLevel0 and the control's rights evaluator.
            this.placeHolderSensorInfo.Content = sensor?.GetUIElementSensorInfo(
                this.UserRightsEvaluator, (int)SigmaPelviliaGlobals.DisplayLevel.DisplayLevel0, true);
            this.placeHolderToolInfo.Content = tool?.GetUIElementToolInfo(
                this.UserRightsEvaluator, (int)SigmaPelviliaGlobals.DisplayLevel.DisplayLevel0, true);

            // Update the visibility of current buttons
            this.OnPropertyChanged("SensorPropertiesSpecified");
        }

        //If a force calibration is needed, this has to be determined by the calling assembly.
        //Different assemblies use different send mapping. This should be respected in calibration.
        //At this point here, the calibration would like to "think" sensors are always differently mapped.
        private static LinearAxis NaiveSensorToAxisMappingForFECalibration(ISensor sensor)
        {
            // Pull sensors map to Z. Every other sensor maps to Y, and so does a null sensor,
            // because null is not an IPullSensor.
            if (sensor is IPullSensor)
            {
                return LinearAxis.Z;
            }
            else
            {
                return LinearAxis.Y;
            }
        }

        #endregion Functions
    }
}
