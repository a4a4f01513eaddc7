/*
 * Provides a WPF editor for one CoreCondorSigma tester configuration, which also serves as the
 * DataContext for the XAML bindings. The constructor that takes parameters builds the dynamic
 * parts of the UI from the tester: one group box per linear axis, joystick parameter editors,
 * button mappings split across two columns and the camera mappings. It also collects the IO port
 * consumers that are exposed to the bindings. Button and checkbox handlers first log the operator
 * action, then call into CoreCondorSigma, and pass any exception to Utils.HandleException. When
 * the control is unloaded, it detaches its handlers and re-initializes the tester on a
 * long-running background task so that edited parameters take effect.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.BridgeInterfaces;
using WELRORA.CoreCondorSigma.Viewmodels;
using WELRORA.CoreCondorSigma.Views;
using WELRORA.ImageStoreImpl;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Interaktionslogik für UserControlEditTesterProperties.xaml
	/// </summary>
	internal partial class UserControlEditTesterProperties : UserControl, INotifyPropertyChanged
	{

		#region Properties
        /// <summary>
        /// The parameterless constructor leaves this null despite the null! initializer; only the
        /// three-argument constructor assigns it, and every handler dereferences it.
        /// </summary>
        private CoreCondorSigma _coreCondorSigma = null!;
		public CoreCondorSigma	CoreCondorSigma
		{
			get { return this._coreCondorSigma; }
			private set
			{
                // This is a reference comparison, so reassigning the same tester instance raises
                // no PropertyChanged.
                if (this._coreCondorSigma != value)
                {
                    this._coreCondorSigma = value;
					this.OnPropertyChanged(nameof(CoreCondorSigma));
                }
			}
		}

		/// <see cref="SigmaConfigurationFlags.UsePidForPositioning"/>
		public bool SigmaConfigurationFlagsUsePidForPositioning => (this.sigmaConfigurationFlags & SigmaConfigurationFlags.UsePidForPositioning) != 0;
		/// <see cref="SigmaConfigurationFlags.UseMotionCompletedEventFromMotorDriver"/>
		public bool SigmaConfigurationFlagsUseMotionCompletedEventFromMotorDriver => (this.sigmaConfigurationFlags & SigmaConfigurationFlags.UseMotionCompletedEventFromMotorDriver) != 0;
		/// <see cref="SigmaConfigurationFlags.UseMoveRelPosition"/>
		public bool SigmaConfigurationFlagsUseMoveRelPosition => (this.sigmaConfigurationFlags & SigmaConfigurationFlags.UseMoveRelPosition) != 0;
		/// <see cref="SigmaConfigurationFlags.UseToolprotectTimeoutHandler"/>
		public bool SigmaConfigurationFlagsUseToolprotectTimeoutHandler => (this.sigmaConfigurationFlags & SigmaConfigurationFlags.UseToolprotectTimeoutHandler) != 0;
		/// <see cref="SigmaConfigurationFlags.UseRestructuredMotorDrivers"/>
		public bool SigmaConfigurationFlagsUseRestructuredMotorDrivers => (this.sigmaConfigurationFlags & SigmaConfigurationFlags.UseRestructuredMotorDrivers) != 0;
		/// <see cref="SigmaConfigurationFlags.HighForce"/>
		public bool SigmaConfigurationFlagsHighForce => (this.sigmaConfigurationFlags & SigmaConfigurationFlags.HighForce) != 0;
		/// <see cref="SigmaConfigurationFlags.PidFfAndFbMotionControl"/>
		public bool SigmaConfigurationFlagsPidFfAndFbMotionControl => (this.sigmaConfigurationFlags & SigmaConfigurationFlags.PidFfAndFbMotionControl) != 0;

		/// <summary>
		/// The list is built once in the constructor from built-in consumers followed by optional
		/// ones; the XAML reads it through DigitalIOConsumers.
		/// </summary>
		private List<IDigitalIOPortConsumer>? _digitalIOConsumers;
		public List<IDigitalIOPortConsumer>? DigitalIOConsumers
		{
			get { return this._digitalIOConsumers; }
			set
			{
				// Only a new list reference raises the notification; adding to or removing from
				// the existing list does not.
				if (this._digitalIOConsumers != value)
                {
	                this._digitalIOConsumers = value;
					this.OnPropertyChanged(nameof(this.DigitalIOConsumers));	
                }
			}
		}
		private List<IAnalogIOPortConsumer>? _analogIOConsumers;
		public List<IAnalogIOPortConsumer>? AnalogIOConsumers
		{
			get { return this._analogIOConsumers; }
			set
			{
				if (this._analogIOConsumers != value)
                {
	                this._analogIOConsumers = value;
					this.OnPropertyChanged(nameof(this.AnalogIOConsumers));
                }
			}
		}

		/// <summary>
		/// This is computed once in the constructor from CheckWhetherOneOrMoreAxesMustBeConverted;
		/// no code in this class recomputes it.
		/// </summary>
		private bool _oneOrMoreAxesMustBeConverted = false;
		/// <summary>
		/// If at least one axis must be converted, this property is <c>true</c>.
		/// Otherwise <c>false</c>.
		/// </summary>
		public bool OneOrMoreAxesMustBeConverted
		{
			get => this._oneOrMoreAxesMustBeConverted;
			private set
			{
				if (this._oneOrMoreAxesMustBeConverted != value)
				{
					this._oneOrMoreAxesMustBeConverted = value;
					this.OnPropertyChanged(nameof(OneOrMoreAxesMustBeConverted));
				}
			}
		}

		/// <summary>
		/// The dependency property defaults to null until the constructor with parameters assigns
		/// the evaluator.
		/// </summary>
		public static readonly DependencyProperty UserRightsEvaluatorProperty = DependencyProperty.Register(nameof(UserRightsEvaluator), typeof(IUserRightsEvaluator), typeof(UserControlEditTesterProperties), new FrameworkPropertyMetadata(default(IUserRightsEvaluator)));
		/// <summary>
		/// Set after object construction using the ctor that also gets an IUserRightsEvaluator instance.
		/// </summary>
		public IUserRightsEvaluator UserRightsEvaluator { get => (IUserRightsEvaluator)this.GetValue(UserRightsEvaluatorProperty); set => this.SetValue(UserRightsEvaluatorProperty, value); }

		#endregion	// Properties

        /// <summary>
        /// This is a copy of the tester's flags taken in the constructor, and the
        /// SigmaConfigurationFlags… getters test bits against it. Because nothing raises
        /// PropertyChanged for those getters, bindings see only the values from construction time.
        /// </summary>
        private SigmaConfigurationFlags sigmaConfigurationFlags;

		#region Event Dispatching
		public event PropertyChangedEventHandler? PropertyChanged;
		/// <summary>
		/// CallerMemberName supplies the caller's name when none is passed, but the setters here
		/// pass nameof explicitly.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
        #endregion // Event Dispatching

		public UserControlEditTesterProperties()
		{
			this.InitializeComponent();
		}

		// We need to pass ImageStoreImpl object because the user controls may be created on a different thread than the WPF thread
		public UserControlEditTesterProperties(in CoreCondorSigma coreCondorSigma, in ImageStoreImpl.ImageStoreImpl imageStore, in IUserRightsEvaluator userRightsEvaluator)
			: this()
        {
			// This must be assigned first, because the helper methods called at the end of the
			// constructor read this.CoreCondorSigma.
			this.CoreCondorSigma = coreCondorSigma;
			this.UserRightsEvaluator = userRightsEvaluator;
			// The explicit cast throws InvalidCastException if the tester does not implement
			// IXmlSerializableConfiguration. The filter string limits the config control's file
			// dialogs to XML dump files, and Utils.BaseDir is passed along with it.
			this.userControlProgramTesterConfig.SetObjectAndStore((IXmlSerializableConfiguration)coreCondorSigma, imageStore, "XML EEProm dump file (*.xml)|*.xml", Utils.BaseDir);
			// Setting the tester as DataContext lets the XAML bind directly to CoreCondorSigma
			// members.
			this.DataContext = coreCondorSigma;
			this.sigmaConfigurationFlags = coreCondorSigma.sigmaConfigurationFlags;

			// create the property editors of all linear axes
			this.containerMotorControls.Children.Clear();
			// A null axis list simply leaves the motor container empty.
			var linearAxes = coreCondorSigma.LinearAxes;
			if (linearAxes != null)
			{
				foreach (var axis in linearAxes)
				{
					// Each axis gets a stack panel holding its property editor, which is built
					// with the rights evaluator, followed by its temperature-correction editor;
					// the panel is wrapped in a group box titled with the axis id.
					var sp = new StackPanel();
					sp.Children.Add(axis.GetUiElementEditProperies(userRightsEvaluator));
					sp.Children.Add(axis.GetUiElementTemperatureCorrection(coreCondorSigma));
					var gb = new GroupBox() { Header = axis.AxisId, Content = sp };
					this.containerMotorControls.Children.Add(gb);
				}
			}

            // The joystick parameter placeholder is cleared and filled only when joysticks are
            // connected; otherwise it keeps whatever the XAML defined.
            if (coreCondorSigma.JoysticksConnected)
            {
				this.placeHolderJoystickProperties.Children.Clear();
                var parameters = coreCondorSigma.JoystickParametersList;
				if (parameters != null)
				{
					foreach (var para in parameters)
					{
						this.placeHolderJoystickProperties.Children.Add(para.getUiElementEditProperies());
					}
				}
			}

			this.placeHolderJoystickButtonMappingsLeft.Children.Clear();
			this.placeHolderJoystickButtonMappingsRight.Children.Clear();
			var mappings = coreCondorSigma.JoystickButtonMappings;
			if (mappings != null)
			{
				for (var i = 0; i < mappings.Count; i++)
				{
					var mapping = mappings[i];
					var ucJoystickButtonMapping = new UserControlJoystickButtonMapping
					{
						DataContext = mapping
					};
					// Integer division decides the split: with 5 mappings, 5/2 = 2, so indices 0
					// and 1 go left and indices 2 to 4 go right. With a single mapping, 1/2 = 0
					// and it goes right.
					if (i < (mappings.Count / 2))
					{
						this.placeHolderJoystickButtonMappingsLeft.Children.Add(ucJoystickButtonMapping);
					}
					else
					{
						this.placeHolderJoystickButtonMappingsRight.Children.Add(ucJoystickButtonMapping);
					}
				}
			}

			// A null argument is passed to the camera-mapping UI factory.
			this.placeHolderCameraMappings.Content = coreCondorSigma.GetUIElementCameraMappings(null);
			this.OneOrMoreAxesMustBeConverted = coreCondorSigma.CheckWhetherOneOrMoreAxesMustBeConverted();

            // The subscriptions are made on every Loaded event rather than once in the
            // constructor.
            this.Loaded += (s, e) =>
            {
	            this.userControlProgramTesterConfig.ConfigHasChanged += this.UserControlProgramTesterConfig_ConfigHasBeenReloaded;
                System.Windows.Application.Current.Exit += this.Current_Exit;
            };
            // The Unloaded handler removes itself, so the re-initialization runs at most once per
            // control instance.
            this.Unloaded += this.UserControlEditTesterProperties_Unloaded;

			// Built-in consumers come first in the list, followed by the optional ones, and the
			// DoTriggers consumers come last.
			var digitalIOConsumers = this.GetBuiltinDigitalIOConsumers();
			digitalIOConsumers.AddRange(this.GetOptionalDigitalIOConsumers());
			this.DigitalIOConsumers = digitalIOConsumers;
			this.AnalogIOConsumers = this.GetAnalogIOConsumers();
        }

        private void Current_Exit(object sender, System.Windows.ExitEventArgs e)
        {
        }

        /// <summary>
        /// Because this is async void, exceptions cannot reach a caller; the try block routes them
        /// to Utils.HandleException instead.
        /// </summary>
        private async void UserControlEditTesterProperties_Unloaded(object sender, RoutedEventArgs e)
        {
            Utils45.LogStartBackgroundTask(this);
            try
            {
			    // Both detaches run before the await, on the thread that raised Unloaded.
			    this.userControlProgramTesterConfig.ConfigHasChanged -= this.UserControlProgramTesterConfig_ConfigHasBeenReloaded;
                this.Unloaded -= this.UserControlEditTesterProperties_Unloaded;

				// re-initialize with updated configuration parameters, so user changes will take effect right away...
				await Task.Factory.StartNew(() =>
				{
					// LongRunning requests a dedicated thread for the re-initialization so it does
					// not tie up a thread-pool worker, and DenyChildAttach keeps tasks started
					// inside it from attaching as children.
					Utils45.LogStartBackgroundTask(this, "Re-initialize Sigma");
					this.CoreCondorSigma.InitializeWithConfigurationParameters();
					Utils.ReportProgress("Sigma re-initialized (because parameters may have changed)");
				}, default, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown inside the background task, because the
                // await rethrows them here.
                Utils.HandleException(ex);
            }
        }

        private void UserControlProgramTesterConfig_ConfigHasBeenReloaded(object? sender, ConfigHasChangedEventArgs e)
        {
	        Utils45.LogFunctionCall(this);
        }

        private void btnManufacturingDateNow_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			// DateTime.Now stores local time, not UTC.
			this.CoreCondorSigma.ManufacturingDate = DateTime.Now;
        }

        private void btnSetPidParametersPullTestsToDefault_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			// Passing true selects one default PID set, and the other-tests button passes false.
			// Copy fills the existing parameter object instead of replacing its reference.
			this.CoreCondorSigma.NonDestructParameters.Copy(Motherboard.GetDefaultPidParameters(true));
        }

        private void btnSetPidParametersOtherTestsToDefault_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			this.CoreCondorSigma.NonDestructParametersOtherTests.Copy(Motherboard.GetDefaultPidParameters(false));
        }

        private async void btnEepromConfigurationTesterDefault_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
            try
            {
                // The work runs on the thread pool so the UI stays responsive. The default config
                // is generated before StoreConfiguration persists it, and reversing the order
                // would store the old values.
                await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask();
					// The argument 0.05 is passed unchanged to GenerateDefaultConfig.
					this.CoreCondorSigma.GenerateDefaultConfig(0.05);
					this.CoreCondorSigma.StoreConfiguration();
				}).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnEepromConfigurationTesterReadTest_Click(object sender, RoutedEventArgs e)
        {
        }

        private void lvIOConnectionRulesDeleteItem_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
            try
            {
                // The context-menu item carries the clicked rule in CommandParameter. If the
                // sender is not a MenuItem, the cast throws and the catch handles it; a parameter
                // of another type yields null and nothing is removed.
                var x = ((MenuItem)sender).CommandParameter as IOConnectionRule;
                if (x is not null)
                {
                    if (x is not null)
                    {
                        // The rule is removed from both the digital and the analog rule
                        // collections.
                        this.CoreCondorSigma.IOConnectionRules.Remove(x);
                        this.CoreCondorSigma.IOConnectionRulesAnalog.Remove(x);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void lvIOConnectionRulesEditItem_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var x = ((MenuItem)sender).CommandParameter as IOConnectionRule;
                if (x is not null)
                {
                    // The dialog edits the rule object in place and is given every digital IO
                    // provider of the tester to choose from.
                    var ucf = new UserControlIOConnectionRule(x, this.CoreCondorSigma.GetAllDigitalIOProviders());
                    var wd = Utils.GetSimpleWindowClose("Change IO", ucf, Window.GetWindow(this), true);
                    _ = wd.ShowDialog();

                    // Connections are rebuilt from the digital rule list after the modal dialog
                    // closes, however it was closed.
                    this.CoreCondorSigma.MkConnections(this.CoreCondorSigma.IOConnectionRules);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void cbEnableDebugLoggingToPc_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			try
			{
                // This sends the tester's current EnableDebugLoggingToPc value to the motion
                // controller.
                this.CoreCondorSigma.SendCommandMotionEnableDebugLoggingToPc(this.CoreCondorSigma.EnableDebugLoggingToPc);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
        }

        private async void btnStoreConfiguration_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			try
			{
                // Storing runs off the UI thread; ConfigureAwait(false) is harmless here because
                // nothing follows the await.
                await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "Store tester configuration");
					this.CoreCondorSigma.StoreConfiguration();
				}).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
        }

        private void cbWhatToClean_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			try
			{
                // The cleaning selection is checked for consistency each time one of its
                // checkboxes is clicked.
                this.CoreCondorSigma.SanityCheckWaferOrWaferTableCleaning();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
        }

        private void PreferredFiducialRecognitionApi_SourceUpdated(object sender, DataTransferEventArgs e)
        {
			// This handler only logs the operator action; the binding itself already updated the
			// source.
			Utils45.OperatorLogSend(this);
		}

        private void btnConvertAxes_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			try
			{
                // Conversion changes only the in-memory configuration, which is why the progress
                // message tells the operator to store it afterwards.
                this.CoreCondorSigma.ConvertAxes();

                Utils.ReportProgress("Axes have been converted. Now store the configuration");
            }
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
        }

        private void CbJoysticksConnected_Checked(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			try
			{
				// Defaults are assigned only when no joystick parameters exist, so values already
				// configured are kept. The joystick editors themselves are built only in the
				// constructor.
				if (this.CoreCondorSigma.JoystickParametersList is null)
					this.CoreCondorSigma.JoystickParametersList = Motherboard.GetDefaultJoystickAxisParameters();
            }
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
        }

        private void BtnDefaultMemoryThresholds_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
			try
			{
	            this.CoreCondorSigma.DefaultMemoryThresholds();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
        }

        private void MiConvert2Style3TableMap_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this);
        }

		private List<IAnalogIOPortConsumer>? GetAnalogIOConsumers()
		{
			// The property pattern matches only a non-null collection and copies it into a new
			// list; a null source yields null, which leaves AnalogIOConsumers null.
			return this.CoreCondorSigma.analogOutputConsumers is { } iAnalogIOPortConsumers ? new List<IAnalogIOPortConsumer>(iAnalogIOPortConsumers) : null;
		}

		private List<IDigitalIOPortConsumer> GetBuiltinDigitalIOConsumers()
		{
			var digitalIOConsumers = new List<IDigitalIOPortConsumer>();
			// The fixed set of tester components is handed, possibly including null entries, to
			// Utils.GetInterfaceImplementers.
			digitalIOConsumers.AddRange(Utils.GetInterfaceImplementers<IDigitalIOPortConsumer>(new List<object?>(new object?[]
			{
				this.CoreCondorSigma.ToolCleaner,
				this.CoreCondorSigma.HeatedCleaner,
				this.CoreCondorSigma.WaferTableCleaner,
				this.CoreCondorSigma.AirValveImpl,
				this.CoreCondorSigma.WaferTable,
				this.CoreCondorSigma.WaferPusher,
				this.CoreCondorSigma.Stacklight
			})));
			return digitalIOConsumers;
		}

		private List<IDigitalIOPortConsumer> GetOptionalDigitalIOConsumers()
		{
			var digitalIOConsumers = new List<IDigitalIOPortConsumer>();
			// This passes the optional tester components through the same helper as the built-in
			// ones.
			digitalIOConsumers.AddRange(Utils.GetInterfaceImplementers<IDigitalIOPortConsumer>(new List<object?>(new object?[]
			{
				this.CoreCondorSigma.ExternalInputTrigger, this.CoreCondorSigma.WorkholderForLeadframes, this.CoreCondorSigma.LightCurtain, this.CoreCondorSigma.SimpleInlineMachine,
			})));
			// The DoTriggers collection is passed to the helper directly rather than wrapped in a
			// new list.
			digitalIOConsumers.AddRange(Utils.GetInterfaceImplementers<IDigitalIOPortConsumer>(this.CoreCondorSigma.DoTriggers));
			return digitalIOConsumers;
		}

        private void BtnOpenIORulesEditor_Click(object sender, RoutedEventArgs e)
        {
            // The IO rules editor opens as a modal window owned by this control's window, with a
            // view model wrapping the same tester instance.
            var viewModel = new ViewModelInputOutputSetup(this.CoreCondorSigma);
            var w = new ViewWindowInputOutputSetup
            {
                DataContext = viewModel,
                Owner = Window.GetWindow(this)
            };
            _ = w.ShowDialog();
        }
    }
}
