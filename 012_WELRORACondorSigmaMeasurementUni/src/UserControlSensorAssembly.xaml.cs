/*
 * Shows one sensor assembly and opens its front-end editor. The host supplies the hardware
 * services and the MU through dependency properties. When the edit button is used on the MU's
 * active assembly, the control runs a calibration sequence. First, on a background task, it
 * disables overload protection, clamps the tool and prepares one stage axis. Next, it shows the
 * editor modally on the UI thread. Finally, on another background task, it resets the stages and
 * re-enables protection. For any other assembly it opens the editor directly with no live
 * communicator, force reader or load provider.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using WELRORA.CondorSigma;
using WELRORA.FrontEnd;
using WELRORA.MoveApi;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits {
	/// <summary>
	/// Interaction logic for UserControlSensorAssembly.xaml
	/// </summary>
	public partial class UserControlSensorAssembly : UserControlNotifyPropertyChanged {
		/// <summary>
		/// Registered with a null default; the calibration path calls into this controller, so the
		/// host must bind it before the edit button is used on the active assembly.
		/// </summary>
		public static readonly DependencyProperty SensorControllerProperty = DependencyProperty.Register("SensorController", typeof (ISensorController), typeof (UserControlSensorAssembly), new FrameworkPropertyMetadata(null));

		public ISensorController SensorController {
			get { return (ISensorController) GetValue(SensorControllerProperty); }
			set { SetValue(SensorControllerProperty, value); }
		}

		public static readonly DependencyProperty FrontEndCommunicatorProperty = DependencyProperty.Register("FrontEndCommunicator", typeof (IFrontEndCommunicator), typeof (UserControlSensorAssembly), new FrameworkPropertyMetadata(null));

		public IFrontEndCommunicator FrontEndCommunicator {
			get { return (IFrontEndCommunicator) GetValue(FrontEndCommunicatorProperty); }
			set { SetValue(FrontEndCommunicatorProperty, value); }
		}

		public static readonly DependencyProperty ForceReaderProperty = DependencyProperty.Register("ForceReader", typeof (IForceReader), typeof (UserControlSensorAssembly), new FrameworkPropertyMetadata(null));

		public IForceReader ForceReader {
			get { return (IForceReader) GetValue(ForceReaderProperty); }
			set { SetValue(ForceReaderProperty, value); }
		}

		public static readonly DependencyProperty ApplyLoadProviderProperty = DependencyProperty.Register("ApplyLoadProvider", typeof (IApplyLoadProvider), typeof (UserControlSensorAssembly), new FrameworkPropertyMetadata(null));

		public IApplyLoadProvider ApplyLoadProvider {
			get { return (IApplyLoadProvider) GetValue(ApplyLoadProviderProperty); }
			set { SetValue(ApplyLoadProviderProperty, value); }
		}

		public static readonly DependencyProperty MachineParametersSensorsWithFiltersProperty = DependencyProperty.Register("MachineParametersSensorsWithFilters", typeof (IMachineParametersSensorsWithFilters), typeof (UserControlSensorAssembly), new FrameworkPropertyMetadata(null));

		public IMachineParametersSensorsWithFilters MachineParametersSensorsWithFilters {
			get { return (IMachineParametersSensorsWithFilters) GetValue(MachineParametersSensorsWithFiltersProperty); }
			set { SetValue(MachineParametersSensorsWithFiltersProperty, value); }
		}

		/// <summary>
		/// Recomputed on each edit click, and again when the editor is built, by comparing the
		/// clicked assembly with the MU's active one.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof (bool), typeof (UserControlSensorAssembly), new FrameworkPropertyMetadata(default(bool)));

		public bool IsSelected {
			get { return (bool) GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public static readonly DependencyProperty MuProperty = DependencyProperty.Register("Mu", typeof (MU), typeof (UserControlSensorAssembly), new FrameworkPropertyMetadata(null));

		public MU Mu {
			get { return (MU) GetValue(MuProperty); }
			set { SetValue(MuProperty, value); }
		}

		bool _isDone;

		public bool IsDone {
			get { return _isDone; }
			set {
				if (_isDone != value) {
					_isDone = value;
					OnPropertyChanged("IsDone");
				}
			}
		}

		public UserControlSensorAssembly() {
			InitializeComponent();
		}

		/// <summary>
		/// This is async void and is not awaited by the click handler, which returns at the first
		/// await. The first await resumes on the captured UI context, which the modal editor needs.
		/// </summary>
		async void CalibrateForceSensorFE(ISensor sensor, ADCFrontEndEeprom eeprom, SensorAssembly sensorAssembly) {
			Utils45.LogFunctionCall(this);

			// Dependency properties can only be read on the UI thread, so the values are copied
			// into locals here for the lambdas that run on background tasks.
			var sensorController = SensorController;
			// If the controller does not implement ILinearMoveApi, stage preparation and reset are
			// skipped while protection and clamping still change.
			var linearMoveApi = SensorController as ILinearMoveApi;

			// With no front-end EEPROM the whole sequence, including the editor, is skipped.
			if (eeprom != null) {
				await Task.Run(() => {
					Utils45.LogStartBackgroundTask(this, "Enable calibration mode for FrontEnd calibration");
					try {
						sensorController.DisableSensorOverloadProtection(true);
						sensorController.ClampTool(true);

						// Prepares the stage for the sensor's maximum value on the single axis
						// chosen by the pull/non-pull mapping.
						if (linearMoveApi != null)
							linearMoveApi.PrepareStages(sensorAssembly.MaxValue, new List<LinearAxis> { NaiveSensorToAxisMappingForFECalibration(sensor) });
					}
					catch (Exception exc) {
						Utils.HandleException(exc);
					}
				});


				// ShowDialog inside blocks until the editor closes, so the restore step below runs
				// only after the operator is done.
				EditForceSensorFE(sensor, eeprom, sensorAssembly);


				// Restores normal operation by passing zero and null to PrepareStages, then
				// re-enables overload protection. Nothing follows this await, so
				// ConfigureAwait(false) needs no return to the UI thread.
				await Task.Run(() => {
					Utils45.LogStartBackgroundTask(this, "Disable calibration mode for FrontEnd calibration");
					try {
						if (linearMoveApi != null)
							linearMoveApi.PrepareStages(0, null);

						sensorController.DisableSensorOverloadProtection(false);
					}
					catch (Exception exc) {
						Utils.HandleException(exc);
					}
				}).ConfigureAwait(false);
			}
		}

		void EditForceSensorFE(ISensor sensor, ADCFrontEndEeprom eeprom, SensorAssembly sensorAssembly) {
			// A null sensor yields a gain of 1, both for the reference EEPROM and for the editor
			// parameters.
			var currentSensorGain = sensor?.XTraGain ?? 1;
			// Builds a reference EEPROM from default front-end values at the current gain; the
			// editor receives it alongside the actual EEPROM.
			var nominalEeprom = SensorAssembly.GetDefaultADCFrontEndEeprom(4.096, currentSensorGain);
			var parameters = new FrontEndEditorParameters {
				VzeroLoadSollwert = 2,
				VfullLoadSollwertPos = 3.6,
				XtraGain = currentSensorGain
			};

			// An assembly without a sensor gets no editor at all, because the image store is
			// looked up by the sensor's serial number.
			if (sensorAssembly.Sensor != null) {
				var imageStoreForSensorAssemblyBySensorSerialNumber = Mu.GetImageStoreForSensorAssemblyBySensorSerialNumber(sensorAssembly.Sensor.SerialNumber);
				// Recomputed here because the non-calibrating path calls this method directly.
				IsSelected = Mu.ActiveSensorAssembly == sensorAssembly;
				UIElement frontEndUserControl;

				// Only the active assembly receives the live communicator, force reader and load
				// provider; the other branch passes null for all three.
				if (IsSelected)
					// ReSharper disable once RedundantArgumentName
					frontEndUserControl = eeprom.GetUIElementADCFrontEnd(nominalEeprom, FrontEndCommunicator, imageStoreForSensorAssemblyBySensorSerialNumber, forceReader: ForceReader, applyLoadProvider: ApplyLoadProvider, nameProviderFrontEnd: sensorAssembly, frontEndEditorParameters: parameters, machineParametersSensor: MachineParametersSensorsWithFilters);
				else
					// ReSharper disable once RedundantArgumentName
					frontEndUserControl = eeprom.GetUIElementADCFrontEnd(nominalEeprom, null, imageStoreForSensorAssemblyBySensorSerialNumber, null, applyLoadProvider: null, frontEndEditorParameters: parameters, nameProviderFrontEnd: sensorAssembly, machineParametersSensor: MachineParametersSensorsWithFilters);

				// Example: an assembly named 'A' whose sensor has serial '123' gives "Frontend of
				// sensor named 'A' with serial no '123'".
				var title = string.Format("Frontend of sensor named '{0}'", sensorAssembly.Name);
				if (sensor != null)
					title += string.Format(" with serial no '{0}'", sensor.SerialNumber);

				// Owned by the window hosting this control; after the dialog closes, the editor
				// element is disposed if it is IDisposable.
				var simpleWindowClose = Utils.GetSimpleWindowClose(title, frontEndUserControl, Window.GetWindow(this), true);
				simpleWindowClose.ShowDialog();
				Utils.SafeDispose(frontEndUserControl as IDisposable);
			}
		}


		void btnEditFE_Click(object sender, RoutedEventArgs e) {
			this.OperatorLogSend();
			try {
				// If the DataContext is anything other than a SensorAssembly, the click does
				// nothing.
				if (DataContext is SensorAssembly sensorAssembly) {
					var sensor = sensorAssembly.Sensor;
					var eeprom = sensorAssembly.FrontEndEeprom;

					IsSelected = Mu.ActiveSensorAssembly == sensorAssembly;
					// CalibrateForceSensorFE returns at its first await, so this handler finishes
					// while the background preparation is still running.
					if (IsSelected)
						CalibrateForceSensorFE(sensor, eeprom, sensorAssembly);
					else
						EditForceSensorFE(sensor, eeprom, sensorAssembly);
				}
			}
			catch (Exception ex) {
				Utils.HandleException(ex);
			}
		}

		/// <summary>
		/// Pull sensors map to the Z axis (the rear axis); every other sensor, including null, maps
		/// to the Y axis (the front axis).
		/// </summary>
		static LinearAxis NaiveSensorToAxisMappingForFECalibration([CanBeNull] ISensor sensor) {
			return sensor is IPullSensor ? LinearAxis.Z : LinearAxis.Y;
		}
	}
}
