/*
 * Runs a concentricity-correction wizard for a sensor with a rotational axis, exposing its
 * settings (pad size, rotation angle, grid offsets, wait/shake timing) to a WPF view. A
 * measurement zeroes the axis's ConcentricityCorrectionVector, then runs three phases in a fixed
 * order. First it photographs a grid of camera positions and stores one ConcentricityPosition per
 * cell in ConcentricityData.Input. Next it makes a tool imprint at each stored tool position,
 * rotated by step × Angle. Last it photographs the same cells again. The imprint and end-image
 * phases only read cells the start phase stored, so the order cannot change. VerifyOffset
 * recomputes the grid size NrXSteps × NrYSteps that all three loops walk, and Save writes the
 * calculated X/Y offsets back into the axis.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using System.Xml.Schema;
using WELRORA.Wpf.MVVM;
using WELRORA.NuGet.MVVM.Commands;
using RelayCommand = WELRORA.Wpf.MVVM.RelayCommand;
using AsyncRelayCommand = WELRORA.Wpf.MVVM.AsyncRelayCommand;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.MoveApi;
using WELRORA.CondorSigma;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using System.Windows.Controls;


namespace WELRORA.ConcentricityCorrectionWizard.ViewModels
{
	/// <summary>
	/// The viewmodel that controls the concentricity correction wizard.
	/// </summary>
	public sealed class ViewModelConcentricityCorretionWizard : ViewModelBaseWithCancelation
	{
		// Set fixed pad size of 10mm in X and Y direction.
		private static double _padWidth = 0.01;
		/// <summary>
		/// These fields are static, so a value changed through one wizard instance carries over to
		/// every later instance in the same process.
		/// </summary>
		private static double _padHeight = 0.01;

		// Set default angle of 90 degrees (4 steps) for concentricity correction.
		private static double _angle = 90.0;

		// Set default to 2000µm (2mm) offset in X and Y direction.
		private static double _xOffset = 0.002;
		/// <summary>
		/// Offsets are grid spacings in the same length unit as the pad size; VerifyOffset divides
		/// by them to size the grid.
		/// </summary>
		private static double _yOffset = 0.002;

		/// <summary>
		/// Formatters turn the stored doubles into user-preference strings and back (Convert /
		/// ConvertBack) for the Formatted* properties.
		/// </summary>
		private FormatterLengthToUserPreference _formlength = new FormatterLengthToUserPreference();
		private FormatterAngleToUserPreference _formangle = new FormatterAngleToUserPreference();

		/// <summary>
		/// Slow speed is used for x, y and z in TesterSlowSpeed; _waitTime is in milliseconds
		/// (passed to Thread.Sleep); _shakeDistance is subtracted from z in PerformWaitAndShake.
		/// </summary>
		private double _slowMovementSpeed = 0.001;
		private int _waitTime = 1000;
		private double _shakeDistance = 0.0001;
		private int _nrShakes = 1;

		/// <summary>
		/// Grid dimensions written only by VerifyOffset; kept as doubles because they come from
		/// Math.Truncate.
		/// </summary>
		private double _nrXSteps = 0.0;
		private double _nrYSteps = 0.0;

		/// <summary>
		/// Null means the current offsets leave enough grid cells for every rotation.
		/// </summary>
		private string _verifyoffsetwarning = null;

		/// <summary>
		/// create new data object storing the concentricity correction settings
		/// </summary>
		public ConcentricityData ConcentricityData { get; } = new ConcentricityData();

		/// <summary>
		/// tester holding the machine with which concentricity is calculated or null
		/// if construction parameters were invalid.
		/// </summary>
		public ITester Tester { get; private set; }

		/// <summary>
		/// sensor assembly holding the sensor with which concentricity is calculated or null
		/// if construction parameters were invalid.
		/// </summary>
		public ISensorAssembly SensorAssembly { get; private set; }

		#region Tool imprint side advanced settings

		/// <summary>
		/// Raises TesterSlowSpeed as well, because that velocity is built from this value.
		/// </summary>
		public double SlowMovementSpeed
		{
			get
			{
				return _slowMovementSpeed;
			}
			set
			{
				if (_slowMovementSpeed != value)
				{
					_slowMovementSpeed = value;
					OnPropertyChanged(nameof(SlowMovementSpeed));
					OnPropertyChanged(nameof(TesterSlowSpeed));
				}
			}
		}

		public int WaitTime
		{
			get
			{
				return _waitTime;
			}
			set
			{
				if (_waitTime != value)
				{
					_waitTime = value;
					OnPropertyChanged(nameof(WaitTime));
				}
			}
		}

		public double ShakeDistance
		{
			get
			{
				return _shakeDistance;
			}
			set
			{
				if (_shakeDistance != value)
				{
					_shakeDistance = value;
					OnPropertyChanged(nameof(ShakeDistance));
				}
			}
		}

		public int NrShakes
		{
			get
			{
				return _nrShakes;
			}
			set
			{
				if (_nrShakes != value)
				{
					_nrShakes = value;
					OnPropertyChanged(nameof(NrShakes));
				}
			}
		}

		/// <summary>
		/// returns the tester max speed for x, y, z and rotational axis or null
		/// if there is no tester, no sensor assembly or the sensor has no rotational axis
		/// </summary>
		public Velocity TesterMaxSpeed
		{
			get
			{
				if (Tester != null && SensorAssembly != null)
				{
					double x, y, z;
					Tester.GetMaxSpeeds(out x, out y, out z);
					// The rotational (p) speed comes from the sensor's own axis, while x, y and z
					// come from the tester.
					IHasPAxis hasp = SensorAssembly.Sensor as IHasPAxis;
					if (hasp != null)
					{
						Velocity v = new Velocity() { x = x, y = y, z = z };
						v.p = hasp.MaxSpeed;
						return v;
					}
				}
				return null;
			}
		}

		public Velocity TesterSlowSpeed
		{
			get
			{
				// Only the linear axes are slowed; p keeps the maximum rotational speed.
				// TesterMaxSpeed must be non-null, which needs a tester, a sensor assembly and a
				// sensor with a rotational axis.
				Velocity v = new Velocity() { x = SlowMovementSpeed, y = SlowMovementSpeed, z = SlowMovementSpeed };
				v.p = TesterMaxSpeed.p;
				return v;
			}
		}
		#endregion

		#region Tool imprint tab
		public double PadWidth
		{
			get
			{
				return (double)_padWidth;
			}
			set
			{
				if (_padWidth != value)
				{
					_padWidth = value;
					OnPropertyChanged(nameof(PadWidth));
					OnPropertyChanged(nameof(FormattedPadWidth));
				}
			}
		}

		public double PadHeight
		{
			get
			{
				return (double)_padHeight;
			}
			set
			{
				if (_padHeight != value)
				{
					_padHeight = value;
					OnPropertyChanged(nameof(PadHeight));
					OnPropertyChanged(nameof(FormattedPadHeight));
				}
			}
		}
		/// <summary>
		/// The getter formats PadWidth in the user's length unit. The setter parses through
		/// ConvertBack and assigns PadWidth, so the usual change notifications still fire.
		/// </summary>
		public string FormattedPadWidth
		{
			get
			{
				string pwidth = _formlength.Convert(this.PadWidth, typeof(String), null, UnitLengthPreset.Culture).ToString();
				return pwidth;
			}
			set
			{
				PadWidth = (double)_formlength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
			}
		}


		public string FormattedPadHeight
		{
			get
			{
				string phei = _formlength.Convert(this.PadHeight, typeof(String), null, UnitLengthPreset.Culture).ToString();
				return phei;
			}
			set
			{
				PadHeight = (double)_formlength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
			}
		}

		/// <summary>
		/// unit of lengths (typically µm)
		/// </summary>
		public string UnitLength
		{
			get
			{
				return UnitLengthPreset.Unit;
			}
		}

		/// <summary>
		/// unit of angles
		/// </summary>
		public string UnitAngle
		{
			get
			{
				return UnitAnglePreset.Unit;
			}
		}

		public double Angle
		{
			get
			{
				return (double)_angle;
			}
			set
			{
				// Rejecting 0, infinity and NaN keeps 360 / Angle finite for NrOfRotations. A
				// valid change also re-runs VerifyOffset, because the rotation count feeds the
				// warning.
				if (_angle != value && value != 0.0 && !Double.IsInfinity(value) && !Double.IsNaN(value))
				{
					_angle = value;
					OnPropertyChanged(nameof(Angle));
					OnPropertyChanged(nameof(FormattedAngle));
					OnPropertyChanged(nameof(NrOfRotations));
					VerifyOffset();
				}
			}
		}

		public Int32 NrOfRotations
		{
			get
			{
				// Rounds 360 / Angle to the nearest integer, e.g. 90 → 4 and 100 → 3.6 → 4.
				return Convert.ToInt32(360.0 / Angle);
			}
			set
			{
				// Integer division: NrOfRotations = 7 gives Angle = 51, which the getter then
				// reports as 360 / 51 ≈ 7.06 → 7.
				Angle = 360 / value;
			}
		}

		public double NrXSteps
		{
			get
			{
				return _nrXSteps;
			}
			// Private setter; only VerifyOffset assigns grid sizes.
			private set
			{
				if (_nrXSteps != value)
				{
					_nrXSteps = value;
					OnPropertyChanged(nameof(NrXSteps));
				}
			}
		}

		public double NrYSteps
		{
			get
			{
				return _nrYSteps;
			}
			private set
			{
				if (_nrYSteps != value)
				{
					_nrYSteps = value;
					OnPropertyChanged(nameof(NrYSteps));
				}
			}
		}

		public string FormattedAngle
		{
			get
			{
				string ang = _formangle.Convert(this.Angle, typeof(String), null, UnitAnglePreset.Culture).ToString();
				return ang;
			}
			set
			{
				Angle = (double)_formangle.ConvertBack(value, typeof(double), null, UnitAnglePreset.Culture);
			}
		}

		public double XOffset
		{
			get
			{
				return (double)_xOffset;
			}
			set
			{
				if (_xOffset != value)
				{
					_xOffset = value;
					// FieldOfViewText embeds the formatted offsets, so it is refreshed here, and
					// the grid is re-verified against the new spacing.
					OnPropertyChanged(nameof(XOffset));
					OnPropertyChanged(nameof(FieldOfViewText));
					VerifyOffset();
				}
			}
		}

		public double YOffset
		{
			get
			{
				return (double)_yOffset;
			}
			set
			{
				if (_yOffset != value)
				{
					_yOffset = value;
					OnPropertyChanged(nameof(YOffset));
					OnPropertyChanged(nameof(FieldOfViewText));
					VerifyOffset();
				}
			}
		}

		public string FormattedXOffsetString
		{
			get
			{
				string off = _formlength.Convert(this.XOffset, typeof(String), null, UnitLengthPreset.Culture).ToString();
				return off;
			}
			set
			{
				XOffset = (double)_formlength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
			}
		}

		public string FormattedYOffsetString
		{
			get
			{
				string off = _formlength.Convert(this.YOffset, typeof(String), null, UnitLengthPreset.Culture).ToString();
				return off;
			}
			set
			{
				YOffset = (double)_formlength.ConvertBack(value, typeof(double), null, UnitLengthPreset.Culture);
			}
		}

		public string RotationImage
		{
			get
			{
				// With no sensor assembly, the null-conditional makes the test false and the shear
				// image is returned.
				if(SensorAssembly?.Sensor is IPullSensor)
                {
					return "..\\Resources\\hookrotation.png";
                }
				return "..\\Resources\\shearrotation.png";
			}
		}

		public string ToolImage
		{
			get
			{
				if (SensorAssembly?.Sensor is IPullSensor)
				{
					return "..\\Resources\\pullsetup.png";
				}
				return "..\\Resources\\pullsetup.png";
			}
		}

		public string VerifyOffsetWarning
		{
			get
			{
				return _verifyoffsetwarning;
			}
			set
			{
				if (_verifyoffsetwarning != value)
				{
					_verifyoffsetwarning = value;
					OnPropertyChanged(nameof(VerifyOffsetWarning));
				}
			}
		}

		/// <summary>
		/// Filled from the tester in the constructor; stays null when the constructor returns
		/// early.
		/// </summary>
		public List<UserControl> CameraControls { get; private set; }

		private StagePosition _selectedStagePosition = StagePosition.CameraBehindWindow;
		public StagePosition SelectedStagePosition
		{
			get
			{
				return _selectedStagePosition;
			}
			set
			{
				// The check also passes while no camera is selected, so reassigning the same
				// position retries the camera lookup. Any lookup failure is handled and leaves
				// SelectedCamera null.
				if (_selectedStagePosition != value || _selectedCamera == null)
				{
					_selectedStagePosition = value;
					OnPropertyChanged(nameof(SelectedStagePosition));
					try
					{
						SelectedCamera = ((ICameraControl)Tester).CameraFromStagePosition(_selectedStagePosition);
					}
					catch (Exception ex)
					{
						Utils.HandleExpectedException(ex);
						SelectedCamera = null;
					}
				}
			}
		}

		private ICameraServiceUi _selectedCamera;
		public ICameraServiceUi SelectedCamera
		{
			get { return _selectedCamera; }
			set
			{
				// Cameras are compared by serial number: a new object with the same serial is
				// ignored, and a change raises the preview and settings elements that are built
				// from the camera.
				if (_selectedCamera == null || _selectedCamera.GetSerialNumber() != value?.GetSerialNumber())
				{
					_selectedCamera = value;
					OnPropertyChanged(nameof(SelectedCamera));
					OnPropertyChanged(nameof(SelectedCameraControl));
					OnPropertyChanged(nameof(SelectedCameraControlSettings));
				}
			}
		}

		private string _progressMessages;
		public string ProgressMessages
		{
			get
			{
				return _progressMessages;
			}
			set
			{
				if (_progressMessages != value)
				{
					_progressMessages = value;
					OnPropertyChanged(nameof(ProgressMessages));
				}
			}
		}

		private string _operatorMessages;
		public string OperatorMessages
		{
			get
			{
				return _operatorMessages;
			}
			set
			{
				if (_operatorMessages != value)
				{
					_operatorMessages = value;
					OnPropertyChanged(nameof(OperatorMessages));
				}
			}
		}

		public string FieldOfViewText
		{
			get
			{
				// The resource format receives the X offset, the length unit and the Y offset, in
				// that order.
				return string.Format(Resources.ViewModelConcentricityCorretionWizard_FieldOfViewAndOffsetText, this.FormattedXOffsetString, this.UnitLength, this.FormattedYOffsetString);
			}
		}

		public UIElement SelectedCameraControl
		{
			get
			{
				var camera = SelectedCamera;
				if (camera == null)
				{
					return null;
				}
				// A new preview element is requested on every read, using the tester's focus
				// service.
				return camera.GetUiElementCameraPreview(Tester.CameraFocusService, null);
			}
		}

		public UIElement SelectedCameraControlSettings
		{
			get
			{
				var camera = SelectedCamera;
				if (camera == null)
				{
					return null;
				}
				return camera.GetUiElementExposureLightsResolution();
			}
		}

		public UIElement ImageProcessingMonitor
		{
			get
			{
				// The control depends on whether the pull or the shear script applies to the
				// current sensor.
				return ConcentricityCorrectionWizard.GetImageProcessingControl(GetScriptname(), this.ConcentricityData);
			}
		}

		private bool _manualFocusEveryPosition = false;
		/// <summary>
		/// manual focus for every position
		/// </summary>
		public bool ManualFocusEveryPosition
		{
			get
			{
				return _manualFocusEveryPosition;
			}
			set
			{
				if (_manualFocusEveryPosition != value)
				{
					_manualFocusEveryPosition = value;
					OnPropertyChanged(nameof(ManualFocusEveryPosition));
				}
			}
		}

		private bool _autoFocus = true;
		/// <summary>
		/// use autofocus instead of joystick
		/// </summary>
		public bool AutoFocus
		{
			get
			{
				return _autoFocus;
			}
			set
			{
				if (_autoFocus != value)
				{
					_autoFocus = value;
					OnPropertyChanged(nameof(AutoFocus));
				}
			}
		}

		private bool _busy = false;
		/// <summary>
		/// True if the machine is busy.
		/// </summary>
		public bool Busy
		{
			get { return _busy; }
			set
			{
				if (_busy != value)
				{
					this._busy = value;
					OnPropertyChanged(nameof(Busy));
				}
			}
		}

		bool _readyForImageProcessing = false;
		/// <summary>
		/// flags indicators if it is allowed to switch to image trigger tab
		/// </summary>
		public bool ReadyForImageProcessing
		{
			get { return _readyForImageProcessing; }
			set
			{
				if (_readyForImageProcessing != value)
				{
					this._readyForImageProcessing = value;
					OnPropertyChanged(nameof(ReadyForImageProcessing));
				}
			}
		}

		/// <summary>
		/// no operator user must be logged in to start the concentricity correction wizard
		/// </summary>
		public bool IsNoOperatorUser
		{
			get
			{
				// Debug.Assert is active only in debug builds. A missing evaluator denies access,
				// and otherwise any one of the three listed roles grants it.
				Debug.Assert(!WindowsIdentity.GetCurrent().IsSystem, "got a system logon from windows, this should not happen!");
				IUserRightsEvaluator userrightsevaluator = ConcentricityCorrectionWizard.GetUserRightsEvaluator();
				if (userrightsevaluator == null)
				{
					return false;
				}
				return userrightsevaluator.IsWELRORAUser || userrightsevaluator.IsEngineer || userrightsevaluator.IsSupervisor;
			}
		}

		/// <summary>
		/// These five messages mirror the resource texts that the measurement phases put into
		/// ProgressMessages.
		/// </summary>
		public string MeasureProgressMessage1
		{
			get
			{
				return Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements1;
			}
		}

		public string MeasureProgressMessage2
		{
			get
			{
				return Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements2;
			}
		}

		public string MeasureProgressMessage3
		{
			get
			{
				return Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements3;
			}
		}

		public string MeasureProgressMessage4
		{
			get
			{
				return Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements4;
			}
		}

		public string MeasureProgressMessage5
		{
			get
			{
				return Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements5;
			}
		}
		#endregion

		#region Commands
		/// <summary>
		/// All commands are created in InitCommands, which the constructor calls before validating
		/// its arguments.
		/// </summary>
		public ICommand UnloadConcentricityWizardCommand { get; private set; }

		public ICommand PerformConcentricityMeasurementsCommand { get; private set; }

		public ICommand SaveConcentricityCorrectionCommand { get; private set; }

		public ICommand AdvancedSettingsCommand { get; private set; }

		public ICommand CancelCommand { get; private set; }
		#endregion

		/// <summary>
		/// This method will first disable the concentricity correction for the given sensor,
		/// make the start images, the tool imprints and the end images and then restore
		/// the concentricity correction.
		/// </summary>
		private async Task PerformConcentricityMeasurementsAsync()
		{
			// The cancellation wrapper is outermost, so the zeroed correction vector is restored
			// before cancellation handling ends. ReadyForImageProcessing is reset first and set
			// true only if all three phases finish without an exception or cancellation.
			await WrapAroundCancelationAsync(() =>
			{
				return WrapAroundDisabledConcentricityCorrectionAsync(async () =>
				{
					ReadyForImageProcessing = false;
					// ConfigureAwait(false) lets continuations, including the synchronous
					// MakeToolImprints, run off the UI thread.
					await MakeStartImagesAsync().ConfigureAwait(false);
					MakeToolImprints();
					await MakeEndImagesAsync().ConfigureAwait(false);
					ReadyForImageProcessing = true;
				});
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// This method will apply the calculated concentricity correction to the rotational axis.
		/// </summary>
		private void SaveConcentricityCorrection()
		{
			// if no calculation was performed do nothing
			if (!ConcentricityData.Calculated)
			{
				// Without a finished calculation there are no offsets to apply.
				return;
			}

			// Requires SensorAssembly to be non-null; the p-axis check below then selects sensors
			// that can take a correction vector.
			var sensor = SensorAssembly.Sensor;
			// apply the x and y offset values to the rotational axis
			if (sensor is IHasPAxis spaxis)
			{
				WrapAroundCancelation(() =>
				{
					if (this.ConcentricityData.XOffsetDistance != null)
					{
						double x = this.ConcentricityData.XOffsetDistance.GetValueOrDefault();
						if (this.ConcentricityData.YOffsetDistance != null)
						{
							double y = this.ConcentricityData.YOffsetDistance.GetValueOrDefault();
							// The X offset is applied with its sign flipped and the Y offset as
							// is; nothing is written unless both offsets exist.
							spaxis.Axis.ConcentricityCorrectionVector = new BaseXYVector() { x = -1.0 * x, y = y };
							// the testers rotate around the air cones. This might be in a different
							// position than where we make the tool imprint. Correct the rotation
							// velocity factor to make sure the rotation is around the tool
							((IPerformActionAroundJoystick)Tester).PerformAction(() =>
							{
								// Rotates the axis by -90.0 relative with the freshly set vector
								// and a factor of 1.0. The value returned is stored as
								// ConcentricityCorrectionRotVelocityFactor.
								double rotvelocityfactor = Tester.RotationalAxisMoveRelative(-90.0, spaxis.Axis.ConcentricityCorrectionVector, 1.0, true);
								spaxis.Axis.ConcentricityCorrectionRotVelocityFactor = rotvelocityfactor;
							}, GetCancelationToken());
						}
					}
				});
			}
		}

		public ViewModelConcentricityCorretionWizard(ITester tester, ISensorAssembly sensorAssembly)
		{
			// Commands are created before validation, so the view can bind even when invalid
			// arguments make the constructor return with Tester, SensorAssembly and CameraControls
			// null.
			InitCommands();
			if (tester == null || sensorAssembly == null || !sensorAssembly.IsValid())
			{
				return;
			}
			Tester = tester;
			// Busy mirrors MachineBusy OR RunningAutomation whenever either tester property
			// changes.
			Tester.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(Tester.MachineBusy) || e.PropertyName == nameof(Tester.RunningAutomation))
				{
					Busy = Tester.MachineBusy || Tester.RunningAutomation;
				}
			};
			CameraControls = Tester.GetCameraControlsForAutomationEditor();
			// _selectedCamera is still null here, so the SelectedStagePosition setter always runs
			// and looks up the camera for the current stage position.
			SelectedStagePosition = Tester.CurrentStagePosition;
			// Keeps the selected stage, and therefore the camera, following the tester's stage
			// position.
			Tester.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(Tester.CurrentStagePosition))
				{
					SelectedStagePosition = Tester.CurrentStagePosition;
				}
			};
			// Assigned last; properties such as RotationImage and GetScriptname read it.
			SensorAssembly = sensorAssembly;
		}

		public override void InitCommands()
		{
			var classname = nameof(ViewModelConcentricityCorretionWizard);
			// Commands other than the measurement command receive a "class.method" name string
			// alongside the delegate.
			UnloadConcentricityWizardCommand = new RelayCommand(UnloadConcentricityWizard, classname + "." + nameof(UnloadConcentricityWizard));
			PerformConcentricityMeasurementsCommand = new AsyncTaskRelayCommand(PerformConcentricityMeasurementsAsync);
			SaveConcentricityCorrectionCommand = new AsyncRelayCommand(SaveConcentricityCorrection, classname + "." + nameof(SaveConcentricityCorrection));
			AdvancedSettingsCommand = new RelayCommand(ShowAdvancedSettings, classname + "." + nameof(ShowAdvancedSettings));
			CancelCommand = new RelayCommand(Cancel, classname + "." + nameof(Cancel));
		}

		private void UnloadConcentricityWizard()
		{
			// Stops any running measurement before a backup is taken.
			CancelCommand.Execute(null);
			if(this.ConcentricityData.TryRunPerformed)
            {
				// Zips a backup of the current pull or shear script, then clears the flag so a
				// second unload does not zip again.
				ConcentricityCorrectionWizard.MakeZippedBackup(GetScriptname());
				this.ConcentricityData.TryRunPerformed = false;
			}
		}

		private void ShowAdvancedSettings()
		{
			// The advanced-settings view model receives this instance and is shown in a modal
			// dialog.
			var vm = new ViewModelAdvancedConcentricitySettings(this);
			var wnd = new WELRORA.ConcentricityCorrectionWizard.Views.ViewAdvancedConcentricityOptions()
			{
				DataContext = vm
			};
			wnd.WrapAroundShowDialogWindow();
		}

		protected override void Cancel()
		{
			// Physical motion is halted when the machine is busy, and the base class then handles
			// the cancellation itself.
			if(Tester?.MachineBusy == true)
			{
				Tester.StopMotion();
			}
			base.Cancel();
		}

		private string GetScriptname()
        {
			// Pull sensors use the pull script and every other sensor uses the shear script;
			// requires SensorAssembly to be non-null.
			if(SensorAssembly.Sensor is IPullSensor)
            {
				return ConcentricityCorrectionWizard.GetPullScriptName();
			}
			return ConcentricityCorrectionWizard.GetShearScriptName();
		}

		private void VerifyOffset()
		{
			VerifyOffsetWarning = null;
			// Counts how many offsets fit in the pad after reserving one offset. With pad 0.01 and
			// offset 0.002, (0.01 − 0.002) / 0.002 = 4, giving a 4 × 4 grid.
			NrXSteps = Math.Truncate((this.PadWidth - this.XOffset) / this.XOffset);
			NrYSteps = Math.Truncate((this.PadHeight - this.YOffset) / this.YOffset);
			// Warns when the grid has fewer cells than rotations: a 4 × 4 grid (16 cells) suits
			// Angle 30 (12 rotations) but not Angle 20 (18 rotations).
			if ((NrXSteps * NrYSteps) < NrOfRotations)
			{
				VerifyOffsetWarning = string.Format(Resources.ViewModelConcentricityCorretionWizard_VerificationWarning, this.FormattedXOffsetString, this.UnitLength, this.FormattedYOffsetString, this.NrOfRotations);
			}
		}

		private async Task WrapAroundDisabledConcentricityCorrectionAsync(Func<Task> action)
		{
			// If the sensor assembly is invalid, or the sensor has no p-axis or its axis is null,
			// the action is not run at all.
			if (SensorAssembly.IsValid())
			{
				IHasPAxis hasp = SensorAssembly.Sensor as IHasPAxis;
				if (hasp != null)
				{
					IAxisRotational paxis = hasp.Axis;
					if (paxis != null)
					{
						// A copy of the current vector is taken so it can be restored after the
						// zeroed run.
						var rememberconcentricity = new BaseXYVector(hasp.Axis.ConcentricityCorrectionVector);
						try
						{
							// Measurements run against the uncorrected axis; the finally block
							// restores the copy even on exception or cancellation.
							paxis.ConcentricityCorrectionVector = new BaseXYVector() { x = 0.0, y = 0.0 };
							await action().ConfigureAwait(false);
						}
						finally
						{
							paxis.ConcentricityCorrectionVector = rememberconcentricity;
						}
					}
				}
			}
		}

		private string GenerateStartPictureFileName(string picturedirectory, int step, int x, int y)
		{
			// Indices are shown one-based, e.g. step 0 at cell (0,0) gives
			// ConcentricityBefore1_1_1.png.
			return Path.Combine(picturedirectory, $"ConcentricityBefore{step + 1}_{x + 1}_{y + 1}.png");
		}

		private string GenerateEndPictureFileName(string picturedirectory, int step, int x, int y)
		{
			return Path.Combine(picturedirectory, $"ConcentricityAfter{step + 1}_{x + 1}_{y + 1}.png");
		}

		private async Task MakeStartImagesAsync()
		{
			// Clears the stored cells and deletes earlier Concentricity*.png and *.hdev files, so
			// the directory and Input hold only this run's start data.
			ConcentricityData.Input.Clear();
			string picturedirectory = ConcentricityCorrectionWizard.GetPictureDirectory();
			string[] files = Directory.GetFiles(picturedirectory, "Concentricity*.png");
			if (files.Length > 0)
			{
				foreach (string file in files)
				{
					File.Delete(file);
				}
			}
			files = Directory.GetFiles(picturedirectory, "*.hdev");
			if (files.Length > 0)
			{
				foreach (string file in files)
				{
					File.Delete(file);
				}
			}
			ProgressMessages = "Step 9: " + Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements1;
			await MakeImagesAsync(true, picturedirectory).ConfigureAwait(false);
			ProgressMessages = null;
		}

		private async Task MakeEndImagesAsync()
		{
			ProgressMessages = "Step 9: " + Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements5;
			// End images reuse the same directory without deleting anything, so the start images
			// stay beside them.
			await MakeImagesAsync(false, ConcentricityCorrectionWizard.GetPictureDirectory()).ConfigureAwait(false);
			ProgressMessages = null;
		}




		/// <summary>
		/// performs the wait and shaking sequence
		/// </summary>
		/// <param name="pos"></param>
		private void PerformWaitAndShake(Position pos)
		{
			// Thread.Sleep blocks the calling thread for WaitTime milliseconds; a value of 0 or
			// less skips the wait.
			if(WaitTime > 0)
            {
				Trace.WriteLine($"Start perform wait with {WaitTime} [ms]. Started at {DateTimeOffset.Now.TimeOfDay.ToString()}");
				Thread.Sleep(WaitTime);
				Trace.WriteLine($"End perform wait with {WaitTime} [ms]. Ended at {DateTimeOffset.Now.TimeOfDay.ToString()}");
			}
			// The shake position differs from the imprint position only by ShakeDistance
			// subtracted from z.
			Position shakepos = new Position(pos) { z = pos.z - ShakeDistance };
			Trace.WriteLine($"Imprint position: {pos}, shake position {shakepos}.");
			Tester.GotoPosition(pos, TesterSlowSpeed);
			// With NrShakes = 1 the path is pos → shakepos → pos → shakepos. With 0 it is pos →
			// shakepos; in both cases the tool ends at shakepos.
			for (int nrshakes = 0; nrshakes < NrShakes; nrshakes++)
			{
				Tester.GotoPosition(shakepos, TesterSlowSpeed);
				Tester.GotoPosition(pos, TesterSlowSpeed);
			}
			Tester.GotoPosition(shakepos, TesterSlowSpeed);
		}

		private void MakeToolImprints()
		{
			// Grid sizes are recomputed so this loop walks the same cells as the start-image loop.
			VerifyOffset();
			ProgressMessages = "Step 9: " + Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements2;
			// The starting position is remembered and restored after all imprints.
			Position pos = Tester.GetPosition(true, true);
			Velocity maxvel = TesterMaxSpeed;
			Velocity lowvel = TesterSlowSpeed;
			int step = 0;
			double? zdiff = null;

			// The in-between-sensors state is read before the loop and restored at the end.
			bool inbetweensensors = Tester.MeasurementUnit.InBetween2Sensors;
			((IPerformActionAroundJoystick)Tester).PerformAction(() =>
			{
				if (inbetweensensors)
				{
					Tester.MeasurementUnit.OptimizeForCameraPosition(false);
				}
				for (int j = 0; j < NrYSteps; j++)
				{
					for (int i = 0; i < NrXSteps; i++)
					{
						ThrowIfCancelellationRequested();
						// Cells without a stored start-image entry are skipped but still count
						// toward step.
						ConcentricityPosition input = ConcentricityData.Input.FirstOrDefault((ConcentricityPosition c) => c.X == i && c.Y == j);
						if (input != null)
						{
							var imprintpos = input;
							// imprintpos is the same object as the stored entry, so writing p
							// changes the entry in ConcentricityData.Input.
							imprintpos.ToolPosition.p = input.Angle;
							ThrowIfCancelellationRequested();
							Tester.GotoPosition(imprintpos.ToolPosition, maxvel);
							ThrowIfCancelellationRequested();
							// Only the first imprint is made by hand: the operator lowers the tool
							// with the joystick and presses DoTest.
							if (zdiff == null)
							{
								ProgressMessages = "Step 9: " + Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements3;
								OperatorMessages = Resources.ViewModelConcentricityCorretionWizard_OperatorTextPressTestButton;
								Tester.WrapAroundEnabledJoyStick(() =>
								{
									Tester.WaitJoystickButtonPressed(WELRORA.TesterInterface.JoystickButtons.DoTest, 2000000.0, GetCancelationToken());
								});
								Position pos1 = Tester.GetPosition(true, true);
								// The depth the operator reached relative to the planned tool z is
								// reused for every later cell. For example, planned 0.010 and
								// reached 0.0125 give zdiff 0.0025, so a later cell planned at
								// 0.011 is imprinted at 0.0135.
								zdiff = pos1.z - imprintpos.ToolPosition.z;
								// perform the timed wait and shake
								PerformWaitAndShake(pos1);
								ThrowIfCancelellationRequested();
								Trace.WriteLine($"Concentricity correction=> x={imprintpos.X}, y={imprintpos.Y}. Go to tool position {imprintpos.ToolPosition}");
								Tester.GotoPosition(imprintpos.ToolPosition, lowvel);
								Trace.WriteLine($"Concentricity correction=> x={imprintpos.X}, y={imprintpos.Y}. Arrived at tool position {Tester.GetPosition(true, false)}");

								// at this point the tip is disengaged, the lens moved to the tip and the axis values reset
								Tester.ResetRelativePositions();

								ThrowIfCancelellationRequested();
								OperatorMessages = null;
								ProgressMessages = "Step 9: " + Resources.ViewModelConcentricityCorretionWizard_MakeMeasurements4;
								Trace.WriteLine($"Concentricity correction=> Z-difference for tool impression: {this._formlength.Convert(zdiff, typeof(String), null, UnitLengthPreset.Culture)}");
							}
							else
							{
								ThrowIfCancelellationRequested();
								Trace.WriteLine($"Concentricity correction=> x={imprintpos.X}, y={imprintpos.Y}. Go to tool position {imprintpos.ToolPosition}");
								Tester.GotoPosition(imprintpos.ToolPosition, maxvel);
								Trace.WriteLine($"Concentricity correction=> x={imprintpos.X}, y={imprintpos.Y}. Arrived at tool position {Tester.GetPosition(true, false)}");
								ThrowIfCancelellationRequested();
								// Automatic imprint depth: the planned tool z plus the zdiff
								// measured at the first cell.
								double newz = imprintpos.ToolPosition.z + zdiff.Value;
								ThrowIfCancelellationRequested();
								Position newpos = new Position(imprintpos.ToolPosition) { z = newz };
								Trace.WriteLine($"Concentricity correction=> x={imprintpos.X}, y={imprintpos.Y}. Go to imprint position {newpos}");
								// perform the timed wait and shake
								PerformWaitAndShake(newpos);
								Trace.WriteLine($"Concentricity correction=> x={imprintpos.X}, y={imprintpos.Y}. Arrived at imprint position {Tester.GetPosition(true, false)}");
								ThrowIfCancelellationRequested();

								Trace.WriteLine($"Concentricity correction=> x={imprintpos.X}, y={imprintpos.Y}. Go to tool position {imprintpos.ToolPosition}");
								Tester.GotoPosition(imprintpos.ToolPosition, lowvel);
								Trace.WriteLine($"Concentricity correction=> x={imprintpos.X}, y={imprintpos.Y}. Arrived at tool position {Tester.GetPosition(true, false)}");
								ThrowIfCancelellationRequested();
							}
						}
						step++;
						// step counts visited cells, so with 4 rotations on a 4 × 4 grid only
						// (0,0) to (3,0) are used; the same rule in MakeImagesAsync keeps both
						// loops on the same cells.
						if (step >= NrOfRotations)
						{
							break;
						}
					}
					if (step >= NrOfRotations)
					{
						break;
					}
				}
				ThrowIfCancelellationRequested();
				// Moves only the Z axis toward the starting position, with MoveZOnlyIfLower set,
				// before the measurement unit is restored and all axes return to pos.
				Tester.GotoPosition(new PositionWithEnabledAxes(pos) { MoveX = false, MoveY = false, MoveZ = true, MoveP = false, MoveZOnlyIfLower = true }, maxvel);
				Tester.MeasurementUnit.OptimizeForCameraPosition(inbetweensensors);
				Tester.GotoPosition(pos, maxvel);
			}, GetCancelationToken());
			ProgressMessages = null;
		}

		private async Task MakeImageAsync(string picturefilename)
		{
			OperatorMessages = string.Format(Resources.ViewModelConcentricityCorretionWizard_OperatorPictureNrMade, picturefilename);
			// wait 200 ms for the camera to stabilize
			ThrowIfCancelellationRequested();
			// Thread.Sleep blocks for 200 ms before the picture, and cancellation is checked on
			// both sides of each pause.
			Thread.Sleep(200);
			ThrowIfCancelellationRequested();
			// make the picture, wait a little more to allow image creation
			await SelectedCamera.SaveCameraPictureAsync(this, picturefilename, SelectedCamera.GetDefaultImageFormat()).ConfigureAwait(false);
			ThrowIfCancelellationRequested();
			await Task.Delay(200).ConfigureAwait(false);
			ThrowIfCancelellationRequested();
		}

		private ConcentricityPosition CreateNewConcentricityPosition(int x, int y, int step, Position camerapos, Position toolpos)
		{
			// The rotation for a cell is step × Angle, e.g. step 2 with Angle 90 gives 180.
			return new ConcentricityPosition()
			{
				X = x,
				Y = y,
				Angle = step * Angle,
				CameraPositon = camerapos,
				ToolPosition = toolpos
			};
		}

		private async Task MakeImagesAsync(bool startimages, string picturedirectory)
		{
			int step = 0;
			// Grid sizes are recomputed so start and end runs walk the same cells.
			VerifyOffset();
			Velocity maxvel = TesterMaxSpeed;
			Velocity lowvel = TesterSlowSpeed;
			Position pos = Tester.GetPosition(true, true);
			Position unwrapedpos = Tester.GetPosition(true, false);
			// Logs the corrected and uncorrected positions side by side as a check that the caller
			// zeroed the correction vector.
			Trace.WriteLine($"Concentricity correction=> Verify if concentricitycorrection is disabled, uncorrected: {unwrapedpos}, corrected: {pos}.");
			// The tool-to-camera offset is read once, for the sensor serial and the selected stage
			// at the starting position, and used for every cell.
			BaseXYZPVector cameraoffset = Tester.GetSensorSpecificOffsetFromToolToCameraAccurate(SensorAssembly.GetSensorSerialNumber(), SelectedStagePosition, pos, false);
			Trace.WriteLine($"Concentricity correction=> Camera offset for {SensorAssembly.GetSensorSerialNumber()} is {cameraoffset}");
			await Tester.PerformAutomationActionAsync(async () =>
			{
				Tester.ResetRelativePositions();
				for (int j = 0; j < NrYSteps; j++)
				{
					for (int i = 0; i < NrXSteps; i++)
					{
						ThrowIfCancelellationRequested();
						if (startimages)
						{
							SelectedCamera.GetParameterValue<Int64>(GenICamParameterId.Width, out Int64 width);
							SelectedCamera.GetParameterValue<Int64>(GenICamParameterId.Height, out Int64 height);
							// Image size and pixel size are rewritten at each cell; the last
							// values read are what ConcentricityData keeps.
							ConcentricityData.Width = (int)width;
							ConcentricityData.Height = (int)height;

							SelectedCamera.GetPixelSizes(out double pixelx, out double pixely);
							ConcentricityData.PixelSizeX = pixelx;
							ConcentricityData.PixelSizeY = pixely;

							// Cells step away from the start by negative multiples of the offsets,
							// e.g. i = 2 with XOffset 0.002 moves x by -0.004.
							BasePELVILIAVector offset = new BasePELVILIAVector() { x = -1 * i * this.XOffset, y = -1 * j * this.YOffset, z = 0.0 };
							Position cameratoolpos = Position.AddOffset(pos, offset);
							ThrowIfCancelellationRequested();
							Trace.WriteLine($"Concentricity correction=> x={i}, y={j}. Go to camera position before imprints are made {cameratoolpos}");
							Tester.GotoPosition(cameratoolpos, lowvel);
							Trace.WriteLine($"Concentricity correction=> x={i}, y={j}. Arrived at camera position {Tester.GetPosition(true, false)}");
							ThrowIfCancelellationRequested();

							if (AutoFocus)
							{
								OperatorMessages = Resources.ViewModelConcentricityCorretionWizard_OperatorTextAutofocus;
								await Tester.FindFocusUnconditionallyAsync(this.SelectedCamera, default).ConfigureAwait(false);
								// The focused z replaces the planned z, so end images later return
								// to the focused height.
								cameratoolpos.z = Tester.GetPosition(true, true).z;
							}
							else if (ManualFocusEveryPosition)
							{
								OperatorMessages = Resources.ViewModelConcentricityCorretionWizard_ManualFocus;
								Tester.WrapAroundEnabledJoyStick(() =>
								{
									Tester.WaitJoystickButtonPressed(WELRORA.TesterInterface.JoystickButtons.DoTest, 2000000.0, GetCancelationToken());
								});
								OperatorMessages = null;
								cameratoolpos.z = Tester.GetPosition(true, true).z;
							}
							Trace.WriteLine($"Concentricity correction=> x={i}, y={j}. Camera position with focus corrected z-height {cameratoolpos}");
							ThrowIfCancelellationRequested();
							// The tool position is the camera position minus the camera offset,
							// then 0.001 lower in z.
							Position toolpos = Position.SubtractOffset(cameratoolpos, cameraoffset);
							toolpos.z -= 0.001; // default offset downwards is 1mm
							Trace.WriteLine($"Concentricity correction=> x={i}, y={j}. Calculated tool position {toolpos} from camera offset {cameraoffset}");
							ConcentricityPosition concentricityPosition = CreateNewConcentricityPosition(i, j, step, cameratoolpos, toolpos);
							concentricityPosition.StartImageName = GenerateStartPictureFileName(picturedirectory, step, i, j);
							await (MakeImageAsync(concentricityPosition.StartImageName).ConfigureAwait(false));
							// The cell is stored only after its picture is taken, so a cancelled
							// run leaves only the completed cells.
							ConcentricityData.Input.Add(concentricityPosition);
						}
						else
						{
							// make some pictures for the user to see how they changed after tool impressions
							var cp = ConcentricityData.Input.FirstOrDefault((c) => c.X == i && c.Y == j);
							if (cp != null)
							{
								var concentricityPosition = cp;
								Trace.WriteLine($"Concentricity correction=> x={i}, y={j}. Go to camera position after imprints are made {concentricityPosition.CameraPositon}");
								Tester.GotoPosition(concentricityPosition.CameraPositon, lowvel);
								Trace.WriteLine($"Concentricity correction=> x={i}, y={j}. Arrived at camera position after imprints are made {Tester.GetPosition(true, false)}");
								concentricityPosition.EndImageName = GenerateEndPictureFileName(picturedirectory, step, i, j);
								await (MakeImageAsync(concentricityPosition.EndImageName).ConfigureAwait(false));
							}
						}
						step++;
						if (step >= NrOfRotations)
						{
							break;
						}
					}
					if (step >= NrOfRotations)
					{
						break;
					}
				}
				// Returns to the starting position at full speed inside the automation action.
				Tester.GotoPosition(pos, maxvel);
			}, true, GetCancelationToken()).ConfigureAwait(false);
		}

	}
}
