/*
 * Shows and edits the stored per-sensor settings of one sensor assembly. The full constructor
 * checks the assembly, finds its storage by the sensor serial number in the machine parameters,
 * and makes that storage the DataContext. The visual content is built only when the control loads:
 * an expander with camera offsets, movable positions and, for P-axis sensors, clean-tool
 * parameters, plus the assembly's own info element. Two buttons reset the test counter and take
 * the machine's current Z as the calibration limit. Exceptions in handlers go to HandleException
 * and are not rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlSensorAssemblySettings.xaml
	/// </summary>
	public partial class UserControlSensorAssemblySettings : UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		public IUserRightsEvaluator UserRightsEvaluator
		{
			get { return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
			set { SetValue(UserRightsEvaluatorProperty, value); }
		}

		/// <summary>
		/// Registered without metadata, so the value defaults to null until set by the constructor
		/// or a binding.
		/// </summary>
		public static readonly DependencyProperty UserRightsEvaluatorProperty =
			DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlSensorAssemblySettings));

		private readonly MachineParameters machineParameters;
		private readonly WELRORA.DatabaseFunctionality.TesterRepository.ITesterRepository repository;
		private readonly ITester tester;
		private readonly ISensorAssembly sensorAssembly;
		private SensorSpecificStorage _sensorSpecificStorage;
		public SensorSpecificStorage SensorSpecificStorage
		{
			get { return _sensorSpecificStorage; }
			set { if (_sensorSpecificStorage != value) { _sensorSpecificStorage = value; OnPropertyChanged(); } }
		}

		private bool _isSelected;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public bool IsSelected { get => _isSelected; set { if (_isSelected != value) { _isSelected = value; OnPropertyChanged(); } } }

		/// <summary>
		/// Loads the XAML and reads machine parameters and repository from Context.GetInstance();
		/// the explicit cast throws if the context holds another parameter type. The full
		/// constructor chains here, so these fields are set before its checks.
		/// </summary>
		public UserControlSensorAssemblySettings()
		{
			InitializeComponent();
			Context context = Context.GetInstance();
			machineParameters = (MachineParameters)context.MachineParameters;
			repository = context.TesterRepository;
		}


		/// <summary>
		/// A null or invalid assembly makes it return early: tester, assembly and storage stay null
		/// and Loaded is never hooked, so no content is built. measurementUnit must be non-null for
		/// the selection check.
		/// </summary>
		public UserControlSensorAssemblySettings(ITester tester, IMeasurementUnit measurementUnit, ISensorAssembly sensorAssembly, int pos, IUserRightsEvaluator userRightsEvaluator) : this()
		{
			if (sensorAssembly == null)
				return;
			if (!sensorAssembly.IsValid())
				return;

			this.tester = tester;
			this.sensorAssembly = sensorAssembly;
			this.UserRightsEvaluator = userRightsEvaluator;

			SensorSpecificStorage = GetSensorSpecificStorage(sensorAssembly);
			DataContext = SensorSpecificStorage;

			// For example, pos 1 with PositionIndexActiveSensor 1 marks this control selected; pos
			// 0 does not.
			IsSelected = (pos == measurementUnit.PositionIndexActiveSensor);
			Loaded += UserControlSensorAssemblySettings_Loaded;
		}

		/// <summary>
		/// WPF may raise Loaded again when the control re-enters the visual tree; both content
		/// slots are then rebuilt and replaced.
		/// </summary>
		private void UserControlSensorAssemblySettings_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				placeHolderSensorSpecificPositions.Content = GetUIElementSensorSpecificStorages(sensorAssembly, tester, SensorSpecificStorage);

				// If the first step throws, this one is skipped; a null element keeps whatever
				// content the slot already had.
				UIElement element = GetUIElement(sensorAssembly, UserRightsEvaluator, 2);
				if (element != null)
				{
					coSensorAssembly.Content = element;
				}
			}
			catch (Exception exception)
			{
				WELRORA.UtilsManaged.Utils.HandleException(exception, false);
				return;
			}
		}

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters call this with no
		/// argument.
		/// </summary>
		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Returns null when the serial number is missing or empty, or when machine parameters are
		/// absent.
		/// </summary>
		private SensorSpecificStorage GetSensorSpecificStorage(ISensorAssembly sensorAssembly)
		{
			string serialNumber = sensorAssembly?.Sensor?.SerialNumber;
			if (string.IsNullOrEmpty(serialNumber))
				return null;
			return machineParameters?.GetSensorSpecificStorage(serialNumber);
		}

		private UIElement GetUIElementSensorSpecificStorages(ISensorAssembly sensorAssembly, ITester tester, SensorSpecificStorage sensorSpecificStorage)
		{
			// The order of this array sets the order of the offset group boxes on screen.
			var record = new[]
			{
				new { Title = WELRORA.CondorSigma.Resources.Offset_left_camera      , vector = sensorSpecificStorage.OffsetFromToolToCameraLeft       },
				new { Title = WELRORA.CondorSigma.Resources.Offset_right_camera     , vector = sensorSpecificStorage.OffsetFromToolToCameraRight      },
				new { Title = WELRORA.CondorSigma.Resources.Offset_2nd_left_camera  , vector = sensorSpecificStorage.OffsetFromToolToCameraLeftLeft   },
				new { Title = WELRORA.CondorSigma.Resources.Offset_2nd_right_camera , vector = sensorSpecificStorage.OffsetFromToolToCameraRightRight },
			};

			var stackPanel = new StackPanel();
			foreach (var item in record)
			{
				GroupBox groupBox = new GroupBox()
				{
					Header = item.Title,
					Content = new Viewbox() { Child = new UserControlBaseXYZPVector() { DataContext = item.vector } }
				};
				stackPanel.Children.Add(groupBox);
			}

			// Each position control gets the tester as its move API; the cast throws if the tester
			// does not implement ISimpleMoveApi.
			stackPanel.Children.Add(new UserControlSensorSpecificPosition((ISimpleMoveApi)tester, sensorSpecificStorage.InitialPosition, WELRORA.CondorSigma.Resources.Initial_position));
			stackPanel.Children.Add(new UserControlSensorSpecificPosition((ISimpleMoveApi)tester, sensorSpecificStorage.UnloadPosition, WELRORA.CondorSigma.Resources.Unload_position));
			stackPanel.Children.Add(new UserControlSensorSpecificPosition((ISimpleMoveApi)tester, sensorSpecificStorage.CleanPosition, WELRORA.CondorSigma.Resources.Clean_position));
			stackPanel.Children.Add(new UserControlSensorSpecificPosition((ISimpleMoveApi)tester, sensorSpecificStorage.TouchdownTestPosition, WELRORA.CondorSigma.Resources.Touchdown_test_position));

			// Only sensors implementing IHasPAxis get the clean-tool group.
			IHasPAxis hasPAxis = sensorAssembly?.Sensor as IHasPAxis;
			if (hasPAxis != null)
			{
				hasPAxis.GetDefaultParametersCleanToolProcedure(out double idleAngle, out double cleanToolTipOffset, out double cleanPosTolProcedureMaxZ, out double userControlLimit);
				// Missing parameters are filled from the sensor defaults and written into the
				// storage, so opening the control changes the stored value.
				if (sensorSpecificStorage.CleanToolProcedureParameters == null)
				{
					sensorSpecificStorage.CleanToolProcedureParameters = CleanToolProcedureParameters.GetDefault(idleAngle, cleanToolTipOffset, cleanPosTolProcedureMaxZ);

				}
				CleanToolProcedureParameters cleanToolProcedureParameters = sensorSpecificStorage.CleanToolProcedureParameters;
				// Rechecked because GetDefault could still give null.
				if (cleanToolProcedureParameters != null)
				{
					GroupBox groupBox = new GroupBox()
					{
						Header = "Parameters for clean tool process",
						Content = cleanToolProcedureParameters.GetUserControl(idleAngle, cleanToolTipOffset, userControlLimit)
					};
					SensorSpecificPosition cleanPosition = sensorSpecificStorage.CleanPosition;
					if (cleanPosition != null)
					{
						// Ties visibility to the clean position's Enabled flag: false collapses
						// the group, true shows it.
						Binding dataItemVisibilityBinding = new Binding("Enabled")
						{
							Source = cleanPosition,
							Mode = BindingMode.OneWay,
							Converter = new BooleanToVisibilityConverter()
						};
						groupBox.SetBinding(VisibilityProperty, dataItemVisibilityBinding);
					}
					stackPanel.Children.Add(groupBox);
				}
			}

			return new Expander()
			{
				Header = WELRORA.CondorSigma.Resources.Sensor_specific_positions,
				Content = stackPanel
			};
		}

		private static UIElement GetReplacementUIElement(string text)
		{
			return new UserControl()
			{
				Content = new TextBlock()
				{
					Text = text,
					VerticalAlignment = VerticalAlignment.Center,
					HorizontalAlignment = HorizontalAlignment.Center
				}
			};
		}

		/// <summary>
		/// Gives a text placeholder for a null or invalid assembly; otherwise the assembly builds
		/// its own info element.
		/// </summary>
		private static UIElement GetUIElement(ISensorAssembly sensorAssembly, IUserRightsEvaluator userRightsEvaluator, int displayLevel)
		{
			if (sensorAssembly == null)
			{
				return	GetReplacementUIElement("No sensor found");
			}
			if (!sensorAssembly.IsValid())
			{
				return GetReplacementUIElement("Sensor invalid");
			}

			return sensorAssembly.GetUIElementSensorAssemblyInfoOperator(userRightsEvaluator, displayLevel, true);
		}

		/// <summary>
		/// Logs the operator action before acting, so the click is recorded even if the reset
		/// fails.
		/// </summary>
		private void BtnClearNrOfTests_Click(object sender, RoutedEventArgs e)
		{
			WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, nameof(BtnClearNrOfTests_Click));
			try
			{
				SensorSpecificStorage.NrOfTests = 0;
			}
			catch (Exception exception)
			{
				WELRORA.UtilsManaged.Utils.HandleException(exception, false);
				return;
			}
		}

		/// <summary>
		/// Reads the position on the thread pool so the UI does not block; only z is kept. The
		/// assignment therefore runs off the UI thread, and exceptions from the task are rethrown
		/// at the await.
		/// </summary>
		private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
		{
			WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, nameof(BtnRefresh_Click));
			try
			{
				await Task.Run(() =>
				{
					Position position = ((ISimplePositionApi)this.tester).GetPosition(false, true);
					SensorSpecificStorage.CalibrationMaxWorkAreaZ = position.z;
				}).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				WELRORA.UtilsManaged.Utils.HandleException(exception, false);
				return;
			}
		}
	}
}
