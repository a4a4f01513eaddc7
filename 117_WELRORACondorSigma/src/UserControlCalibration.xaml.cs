/*
 * Drives force-sensor calibration on a connected tester from a WPF control. It loads the stored
 * calibration measurements of the active sensor assembly from the repository and runs calibration
 * lifts through the tester, adding each peak force to binding lists shown in two Xceed grids. From
 * those lists it computes polynomial, multi-segment or temperature coefficients and writes them to
 * the sensor and back to the repository. The Loaded handler puts the tester into calibration mode
 * and subscribes to tester and user events; Unloaded undoes both and saves. After any change of
 * sensor, user or coefficients the code runs LoadCalibrationData, LoadSensorControl and
 * LoadCurrentAssembliesData in that order, which rebuild the shared fields
 * calibration_measurements, sensor_setting, calmeasxmlstring, curcaldata and curtemdata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;
using WELRORA.XceedDatagridExtensions;

namespace WELRORA.CondorSigma
{
	public partial class UserControlCalibration : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// PropertyChanged is raised only on a real change. The stop button clears this flag, and
		/// the lift loop in RunCalibrationMethod checks it before every lift, so clearing it ends a
		/// run after the lift in progress.
		/// </summary>
		public bool RunningCalibration { get => _runningcalibration; set { if (_runningcalibration != value) { _runningcalibration = value; OnPropertyChanged("RunningCalibration"); } } }
		/// <summary>
		/// The setter is private and only the tester-taking constructor assigns it.
		/// OnPropertyChanged picks up the name "Tester" through CallerMemberName.
		/// </summary>
		public ITester Tester { get => _tester; private set { _tester = value; OnPropertyChanged(); } }

		/// <summary>
		/// Rebuilt from scratch each time the calibration list is loaded or cleared; its View is
		/// what dbCalibrationMeasurements displays.
		/// </summary>
		private global::Xceed.Wpf.DataGrid.DataGridCollectionViewSource dvs_CalibrationMeasurements;
		/// <summary>
		/// Rebuilt together with the temperature list; grouped and sorted by weightset, which holds
		/// the "Run N" label in temperature mode.
		/// </summary>
		private global::Xceed.Wpf.DataGrid.DataGridCollectionViewSource dvs_TemperatureMeasurements;
		/// <summary>
		/// Repository record for the active assembly. It is replaced by the object that
		/// SetCalibrationMeasurementsFromSensorSetting returns each time measurements are written.
		/// </summary>
		private SPCDatabase.SSET_SensorSetting sensor_setting;
		/// <summary>
		/// The measurement set every other method reads and edits: lift settings, method, type, the
		/// multisegment flag, both measurement lists and the previous-calibration bytes.
		/// </summary>
		private CalibrationMeasurements calibration_measurements;
		/// <summary>
		/// Copy of the sensor's calibration data taken by LoadCalibrationData; the calculated-value
		/// grid column uses it.
		/// </summary>
		private ICalibrationData curcaldata;
		/// <summary>
		/// Temperature calibration data taken by LoadCalibrationData. When it is not null,
		/// DetermineCalibrationADC and the grid columns correct raw ADC values with it.
		/// </summary>
		private ITemperatureCalibrationData curtemdata;
		/// <summary>
		/// XML snapshot of the measurement set as last loaded or stored. SaveCalibrationData writes
		/// to the repository only when a fresh serialization differs from it.
		/// </summary>
		private string calmeasxmlstring;
		private BindingList<CalibrationMeasurement> calmeaslist;
		private BindingList<TemperatureMeasurement> temmeaslist;
		/// <summary>
		/// Set by the add-weight and add-temperature buttons. It decides whether lifts go to the
		/// temperature list with a fixed setpoint or to the calibration list with the method's
		/// setpoint.
		/// </summary>
		private bool temperaturemode;
		/// <summary>
		/// Number of runs already in the temperature grid when a temperature run starts;
		/// ProcessMeasurementResult labels new rows "Run" plus this count plus one.
		/// </summary>
		private int nrtemperatureruns;
		private readonly IUserRightsEvaluator userRightsEvaluator;
		private readonly MachineParameters machineParameters;
		private readonly ITesterRepository repository;
		/// <summary>
		/// Passed to the report printer in LaunchWindow. ShowWELRORAOptions and the show-previous
		/// checkbox set it.
		/// </summary>
		private bool showprevious = true;
		/// <summary>
		/// Window whose Closing event triggers a save. It is captured in the Loaded handler.
		/// </summary>
		private Window owner;
		/// <summary>
		/// Exists only while an add-weight or add-temperature run is active; Unloaded cancels it so
		/// the run stops when the control goes away.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		private bool _runningcalibration;
		private ITester _tester;

		/// <summary>
		/// Only builds the XAML. The Loaded and Unloaded handlers are attached only by the other
		/// constructor, so a control made this way never loads data.
		/// </summary>
		public UserControlCalibration()
		{
			this.InitializeComponent();
		}

		public UserControlCalibration(ITester tester, ITesterRepository testerRepository, IUserRightsEvaluator userRightsEvaluator) : this()
		{
			// Building the control needs a connected tester; otherwise NoTesterConnectedException
			// is thrown before any field is set.
			if ((tester == null) || !tester.IsConnected)
			{
				throw new NoTesterConnectedException();
			}
			// A direct cast, so the context must hold a MachineParameters instance; any other type
			// throws InvalidCastException.
			this.machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
			this.repository = testerRepository;
			this.Tester = tester;
			this.userRightsEvaluator = userRightsEvaluator;
			this.cbToolProtect.DataContext = this.Tester;
			// A checked tool-protection box leaves calibration mode, and an unchecked box enters
			// it. The box is disabled while the task runs so a second click cannot start an
			// overlapping mode change. The IsLoaded guard ignores changes made while the control
			// is not loaded.
			this.cbToolProtect.Checked += async (s, e) => { if (this.cbToolProtect.IsLoaded) { this.cbToolProtect.IsEnabled = false; await TaskServices.RunTask("UnsetCalibrationMode", this.UnsetCalibrationMode); this.cbToolProtect.IsEnabled = true; } };
			this.cbToolProtect.Unchecked += async (s, e) => { if (this.cbToolProtect.IsLoaded) { this.cbToolProtect.IsEnabled = false; await TaskServices.RunTask("SetCalibrationMode", this.SetCalibrationMode); this.cbToolProtect.IsEnabled = true; } };
			// The setup runs only when the parent tab item is selected, so a control sitting in a
			// hidden tab does not switch the tester into calibration mode.
			this.Loaded += async (s, e) => {
				try
				{
					Utils45.LogFunctionCall(this, "Loaded");
					if (Utils.IsParentTabItemSelected(this.Parent))
					{
						if (this.Tester != null)
						{
							// These subscriptions are removed again in Unloaded; loading twice
							// without unloading would attach the handlers twice.
							this.Tester.MuChanged += this.measurement_unit_unmounted;
							this.Tester.ActiveSensorAssemblyChanged += this.active_sensorAssembly_changed;
						}
						this.machineParameters.UserChanged += this.MachineParameters_UserChanged;
						this.owner = Window.GetWindow(this);
						this.owner.Closing += owner_Closing;
						// This order matters. LoadCalibrationData sets curcaldata, curtemdata and
						// the user options, LoadSensorControl fills the sensor combo, and
						// LoadCurrentAssembliesData builds the measurement set and grids that use
						// them.
						this.LoadCalibrationData();
						this.LoadSensorControl();
						this.LoadCurrentAssembliesData();
						if (this.Tester != null)
						{
							// Because of ConfigureAwait(false), the code after this await runs on
							// a thread-pool thread. That is why the combo selection below goes
							// through the dispatcher.
							await Task.Factory.StartNew(SetCalibrationMode).ConfigureAwait(false);
							var measurementUnit = this.Tester.MeasurementUnit;
							if (measurementUnit != null)
							{
								// Selecting the active position makes
								// comboSensorList_SelectionChanged return early, because the index
								// already equals PositionIndexActiveSensor.
								TaskServices.PerformInvokeDispatcherAction(() => comboSensorList.SelectedIndex = measurementUnit.PositionIndexActiveSensor, nameof(UserControlCalibration));
							}
						}
					}
				}
				catch (Exception err)
				{
					Utils.HandleException(err);
				}
			};
			this.Unloaded += async (s, e) => {
				try
				{
					// Cancels a running add-weight or temperature run before the handlers are
					// removed.
					this.cancellationTokenSource?.Cancel();
					this.machineParameters.UserChanged -= this.MachineParameters_UserChanged;

					if (this.Tester != null)
					{
						this.Tester.ActiveSensorAssemblyChanged -= this.active_sensorAssembly_changed;
						this.Tester.MuChanged -= this.measurement_unit_unmounted;
						// The data is saved before calibration mode is left, while the tester
						// still reports the same active assembly.
						this.SaveCalibrationData();
						// Leaves calibration mode and calls PrepareStages with zero, both off the
						// UI thread.
						await TaskServices.RunTask("UserControlCalibration.UnLoaded", () => { this.UnsetCalibrationMode(); this.ReducePowerToTheStages(); }).ConfigureAwait(false);
					}
				}
				catch (Exception err)
				{
					Utils.HandleException(err);
				}
			};
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
		{
			// The handler is copied to a local so a concurrent unsubscribe cannot leave a null
			// delegate between the check and the call.
			var handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Resets to the restricted view first. Report editing, multi-segment selection, the
		/// temperature ADC column and the temperature tab are then re-enabled only for
		/// IsWELRORAUser. Other users get the previous calibration shown by default.
		/// </summary>
		private void ShowWELRORAOptions(User user)
		{
			// Everything is first reset to the restricted state, so calling this again after a
			// user change never leaves privileged controls visible.
			this.showprevious = true;
			this.ButtonEdit.Visibility = Visibility.Collapsed;
			this.tabcontrolCalibrationMeasurements.SelectedIndex = 0;
			this.tabitemTemperatureCalibration.Visibility = Visibility.Collapsed;
			this.columnTempADC.Visible = false;
			this.CheckMultipleSegementedCalibration.IsEnabled = false;
			if ((user != null) && user.IsWELRORAUser)
			{
				this.showprevious = false;
				this.ButtonEdit.Visibility = Visibility.Visible;
				this.CheckMultipleSegementedCalibration.IsEnabled = true;
				this.columnTempADC.Visible = true;
				this.tabitemTemperatureCalibration.Visibility = Visibility.Visible;
			}
			CheckShowPreviousCalibration.IsChecked = this.showprevious;
		}

		/// <summary>
		/// Saves only while the control is loaded, so closing the window does not write data for a
		/// control that has already been unloaded.
		/// </summary>
		private void owner_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				if (this.IsLoaded)
					this.SaveCalibrationData();
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ReducePowerToTheStages()
		{
			Trace.WriteLine("Reducing power to the stages");
			// Calls PrepareStages with a zero value and no axis list, where
			// LoadCurrentAssembliesData passes the sensor's maximum and the X, Y and Z axes.
			this.Tester.PrepareStages(0, null);
		}

		private void SaveCalibrationData()
		{
			// Saves to the repository only when the measurement set has changed since the snapshot
			// in calmeasxmlstring. This method does not update the snapshot, so every later call
			// compares against the same earlier state.
			Utils45.LogFunctionCall(this, "SaveCalibrationData");
			try
			{
				var sensorassembly = this.Tester.CurrentlyActiveSensorAssembly;
				if (sensorassembly != null)
				{
					// CreateSensorSetting also replaces calibration_measurements with a new,
					// initialized set. The XML compared below is then that of the new set.
					if (this.sensor_setting == null)
					{
						CreateSensorSetting(sensorassembly);
					}

					var calibrationMeasurementsXml = this.StoreCalibrationMeasurementsToXMLString(this.calibration_measurements);
					if (calibrationMeasurementsXml != this.calmeasxmlstring)
					{
						Trace.WriteLine("Saving calibration measurements");
						// The calibration-change flag is cleared before the record is written.
						// Only calculation paths set the history flag, through
						// SetCalibrationChangeForHistory.
						this.sensor_setting.SSET_CalibrationChange = false;
						this.sensor_setting = this.repository.SetCalibrationMeasurementsFromSensorSetting(this.sensor_setting, sensorassembly, this.calibration_measurements);
						this.repository.SavePendingChanges();
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void MachineParameters_UserChanged(object sender, UserChangedEventArgs e)
		{
			Utils45.LogFunctionCall(this, "MachineParameters_UserChanged");
			// The user can change from any thread. The refresh is handed to QueueInvoke because it
			// touches WPF controls.
			this.QueueInvoke(() =>
			{
				try
				{
					// Applies the rights of the new user first, then reloads the sensor combo and
					// the measurement set for that user.
					this.ShowWELRORAOptions(e.User);
					this.LoadSensorControl();
					this.LoadCurrentAssembliesData();
				}
				catch (Exception err)
				{
					Utils.HandleException(err);
				}
			});
		}

		private void LoadSensorControl()
		{
			try
			{
				// This variable is not used below; the combo and picture depend only on the
				// measurement unit.
				var sensor = this.Tester.CurrentlyActiveSensorAssembly;
				var measurementUnit = this.Tester.MeasurementUnit;
				if (measurementUnit != null)
				{
					var sensorassemblies = measurementUnit.SensorAssemblies;
					if (sensorassemblies != null)
					{
						int nrofsensors = sensorassemblies.Length;
						if (nrofsensors > 0)
						{
							// The combo's items are the positions 0 to n-1, not the assemblies, so
							// SelectedIndex equals the position index that SelectSensorByPosition
							// takes. For example, three assemblies give the items 0, 1 and 2; the
							// assemblies array is only the DataContext.
							var sourcearr = new int[nrofsensors];
							for (int i = 0; i < nrofsensors; i++)
							{
								sourcearr[i] = i;
							}
							this.comboSensorList.DataContext = sensorassemblies;
							this.comboSensorList.ItemsSource = sourcearr;
							this.comboSensorList.SelectedIndex = measurementUnit.PositionIndexActiveSensor;
						}
					}
				}

				// Shows the picture of the mounted measurement unit. Otherwise it shows the
				// tester's placeholder, also when the head is mounted but no unit object exists.
				if (this.Tester.HeadMounted && measurementUnit != null)
				{
					this.placeHolderMU.Content = measurementUnit.GetUserControlMUPicture(this.placeHolderMU.Width, this.placeHolderMU.Height);
				}
				else
				{
					this.placeHolderMU.Content = this.Tester.GetUIElementNoMeasurementUnitMounted(this.placeHolderMU.Width, this.placeHolderMU.Height);
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		/// <summary>
		/// Creates a repository record with a fresh FromKg measurement set whose target comes from
		/// the tester's ADC resolution. It picks the first valid method for the assembly and saves
		/// at once, so the record exists even if nothing else is saved.
		/// </summary>
		private void CreateSensorSetting(ISensorAssembly sensorassembly)
		{
			this.calibration_measurements = new CalibrationMeasurements(this.machineParameters.CurrentUser, this.repository);
			this.calibration_measurements.InitCalibrationMeasurements(sensorassembly, CalibrationTypes.FromKg, this.machineParameters.AvailableMethodTypes);
			this.calibration_measurements.SetCalibrationTarget(this.Tester.AccuracyInBits);
			this.sensor_setting = this.repository.AddSensorSetting(sensorassembly, this.calibration_measurements);
			this.sensor_setting.SSET_MethodNr = this.repository.GetFirstValidMethodforAssembly(sensorassembly, false);
			this.repository.SavePendingChanges();
		}

		private void LoadCurrentAssembliesData()
		{
			Utils45.LogFunctionCall(this, "LoadCurrentAssembliesData");
			var sensorassembly = this.Tester.CurrentlyActiveSensorAssembly;
			// Without a valid active assembly the calibration panels are hidden and no measurement
			// set is loaded.
			if ((sensorassembly != null) && sensorassembly.IsValid())
			{
				try
				{
					this.ShowCalibrationOptions();
					// Deletes all stored lift graph files. Each reload therefore starts with an
					// empty results directory, whatever assembly the files belonged to.
					this.ClearCalibrationResultsDirectory();

					var sensor = sensorassembly.Sensor;

					// The temperature column title carries the unit chosen in the temperature
					// preset.
					this.columnTemp.Title = string.Format(CultureInfo.CurrentCulture, "Temp. {0}", UnitTemperaturePreset.UnitInBrackets);

					this.sensor_setting = this.repository.GetSensorSetting(sensorassembly);
					if (this.sensor_setting == null)
					{
						this.CreateSensorSetting(sensorassembly);
					}
					if (this.sensor_setting != null)
					{
						// The stored serial number is compared with its spaces removed. On a
						// mismatch a new record and measurement set are created for the mounted
						// sensor.
						if (this.sensor_setting.SSET_SensorSerialNr.Replace(" ", string.Empty) != sensorassembly.GetSensorSerialNumber())
						{
							this.CreateSensorSetting(sensorassembly);
						}

						// Called for its effect on the record; the returned assembly is not used.
						this.repository.GetSensorAssemblyFromSensorSetting(this.sensor_setting);

						this.calibration_measurements = this.repository.GetCalibrationMeasurementsFromSensorSetting(this.sensor_setting);
						// The result can be null. The else branch further down then builds an
						// empty measurement set instead.
						this.calibration_measurements?.VerifyTarget(this.Tester.AccuracyInBits);
						if (sensor != null && this.calibration_measurements != null)
						{
							var sensordata = sensor.CalibrationData;
							// The type of the sensor's stored data decides the multisegment flag.
							// Polynomial data gives false, data of exactly
							// SensorCalibrationDataWithMultipleSegments gives true, and any other
							// type keeps the stored flag.
							if (sensordata is ICalibrationDataPolynominal)
								this.calibration_measurements.multisegment = false;
							else
							if (sensordata?.GetType() == typeof(SensorCalibrationDataWithMultipleSegments))
								this.calibration_measurements.multisegment = true;
						}

						if (this.calibration_measurements != null)
						{

							// The snapshot is taken here, before the method-dependent changes to
							// calibrationtype and multisegment below. The next save therefore
							// writes those changes.
							this.calmeasxmlstring = this.StoreCalibrationMeasurementsToXMLString(this.calibration_measurements);

							this.CheckMultipleSegementedCalibration.IsChecked = this.calibration_measurements.multisegment;

							if (this.calibration_measurements.calibrationmeasurements != null)
							{
								// A force-gauge method always means segmented calibration:
								// setpoints are shown with the percentage template, comparers as
								// force, and multisegment is set to true.
								if (this.calibration_measurements.calibrationmethod is IMethodForceGaugeCalibration)
								{
									this.SetContentTemplateforSetpoint("column_percentage");
									this.SetContentTemplateforComparer("column_force");
									this.calibration_measurements.calibrationtype = CalibrationTypes.Segmented;
									this.calibration_measurements.multisegment = true;
								}
								else
								{
									// Any other method is calibrated from known weights: setpoints
									// and comparers use the weight template and the type is
									// FromKg.
									this.SetContentTemplateforSetpoint("column_weight");
									this.SetContentTemplateforComparer("column_weight");
									this.calibration_measurements.calibrationtype = CalibrationTypes.FromKg;
								}

								var method = this.calibration_measurements.calibrationmethod;

								if (method != null)
								{
									if (method is IMethodForceGaugeCalibration)
									{
										// rotate stages to standard loadcell location
										Tester.PrepareStages(sensorassembly.MaxValue, new List<LinearAxis> { LinearAxis.X, LinearAxis.Y, LinearAxis.Z });
									}
									var resultdefinitions = (method as IBasicMethod).TestResultDefinitions;
									if (resultdefinitions != null && resultdefinitions.Count > 0)
									{
										// Only the first result definition is used; it names the
										// calculated-value column, for example its peak-force type
										// plus the force unit.
										TestResultDefinition def = resultdefinitions[0];
										if (def != null)
										{
											column_calculated.Title = $"{TestResultUtils.TestResultType2a(def.TestResultType)} {UnitForcePreset.UnitInBrackets}";
										}
									}

									// Re-syncs the multisegment checkbox, because the force-gauge
									// branch above may have changed the flag after it was first
									// shown.
									this.PreparedatagridAndSliders();
								}

								this.LoadCalibrationMeasurementList();
								this.LoadTemperatureMeasurentList();
								this.ShowMethodInfo();
							}
						}
						else
						{
							// The repository had no measurements for this record. A fresh FromKg
							// set with empty lists replaces it, and clearing the snapshot makes
							// the next save compare unequal.
							this.calmeasxmlstring = string.Empty;
							this.calibration_measurements = new CalibrationMeasurements(this.machineParameters.CurrentUser, this.repository);
							this.calibration_measurements.InitCalibrationMeasurements(sensorassembly, CalibrationTypes.FromKg, this.machineParameters.AvailableMethodTypes);
							this.calibration_measurements.SetCalibrationTarget(this.Tester.AccuracyInBits);
							this.ClearCalibrationMeasurementList();
							this.ClearCalibrationResultsDirectory();
							this.PreparedatagridAndSliders();
							this.ShowMethodInfo();
						}
					}
				}
				catch (Exception err)
				{
					Utils.HandleException(err);
				}
			}
			else
			{
				this.HideCalibrationOptions();
			}
		}

		private void HideCalibrationOptions()
		{
			this.ButtonMethodSettings.Visibility = Visibility.Collapsed;
			// Hidden, not Collapsed, so the options area keeps its place in the layout while the
			// assembly is missing.
			this.stackCalibrationOptions.Visibility = Visibility.Hidden;
			this.scrollCalibrationMethodInfo.Visibility = Visibility.Collapsed;
			// Removing the ItemsSource leaves the grid empty instead of showing rows of the
			// previous assembly.
			this.dbCalibrationMeasurements.ItemsSource = null;

			this.stackCalibration.Visibility = Visibility.Collapsed;
			this.gridCalSettings.Visibility = Visibility.Hidden;
		}

		private void ShowCalibrationOptions()
		{
			this.ButtonMethodSettings.Visibility = Visibility.Visible;
			this.stackCalibrationOptions.Visibility = Visibility.Visible;
			this.scrollCalibrationMethodInfo.Visibility = Visibility.Visible;
			this.stackCalibration.Visibility = Visibility.Visible;
			this.gridCalSettings.Visibility = Visibility.Visible;
		}

		private void SetContentTemplateforSetpoint(string templateName)
		{
			// FindResource throws when the key is missing, so the null check only guards against a
			// resource that is not a DataTemplate.
			var template = this.dbCalibrationMeasurements.FindResource(templateName) as DataTemplate;
			if (template != null)
			{
				this.columnSetpoint.CellContentTemplate = template; // template for cell
				this.columnSetpoint.GroupValueTemplate = template;  // template for group
				this.columnSetpointValue.CellContentTemplate = template; // template for cell
				this.columnSetpointValue.GroupValueTemplate = template;  // template for group
			}
		}

		private void SetContentTemplateforComparer(string templateName)
		{
			// The comparer template is applied to both the calibration grid's and the temperature
			// grid's comparer columns.
			var template = this.dbCalibrationMeasurements.FindResource(templateName) as DataTemplate;
			if (template != null)
			{
				this.columnComparer.CellContentTemplate = template; // template for cell
				this.columnComparer.GroupValueTemplate = template;  // template for group

				this.columnComparerTemp.CellContentTemplate = template; // template for cell
				this.columnComparerTemp.GroupValueTemplate = template;  // template for group
			}
		}

		private void PreparedatagridAndSliders()
		{
			// Makes the checkbox match the flag without going through user input. Its Checked and
			// Unchecked handlers only copy the same value back.
			this.CheckMultipleSegementedCalibration.IsChecked = this.calibration_measurements.multisegment;

			this.sliderNrofLifts.IsEnabled = true;
			this.sliderNrofPreLifts.IsEnabled = true;

			// Binds the settings grid, including the lift and pre-lift sliders, to the current
			// measurement set. Replacing calibration_measurements requires calling this again.
			this.gridCalSettings.DataContext = this.calibration_measurements;
		}

		private string StoreCalibrationMeasurementsToXMLString(CalibrationMeasurements calmeas)
		{
			try
			{
				if (calmeas != null)
				{
					// Writes the set with type information. The string serves as a change
					// snapshot, and an empty string comes back on null input or on a serialization
					// error.
					return XmlUtils.XmlWriteWithTypeInfo("CalibrationMeasurements", calmeas);
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
			return string.Empty;
		}

		private void LoadCalibrationData()
		{
			Utils45.LogFunctionCall(this, "LoadCalibrationData");
			try
			{
				// curcaldata is reset so a sensor without data leaves it null. curtemdata is only
				// reassigned when a sensor exists, so with no assembly it keeps its previous
				// value.
				this.curcaldata = null;
				var sensorassembly = this.Tester.CurrentlyActiveSensorAssembly;
				if (sensorassembly != null)
				{
					var sensor = sensorassembly.Sensor;
					if (sensor != null)
					{
						this.curtemdata = sensor.TemperatureCalibrationData;
						if (this.curtemdata != null)
						{
							Trace.WriteLine("Using temperature calibration with : " + this.curtemdata.ToString());
						}
						this.curcaldata = sensor.CalibrationData;
						if (this.curcaldata != null)
						{
							Trace.WriteLine("Using calibration data with : " + this.curcaldata.ToString());
						}
						// User options are applied only when a sensor is present; without one the
						// visibility of the privileged controls stays as it was.
						this.ShowWELRORAOptions(this.machineParameters.CurrentUser);
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ClearCalibrationResultsDirectory()
		{
			Utils45.LogFunctionCall(this, "ClearCalibrationResultsDirectory");
			try
			{
				// Reading the directory can fail, for example when it does not exist; the outer
				// catch reports that and nothing is deleted.
				var dir = new DirectoryInfo(this.machineParameters.CalResultsDir);
				var files = dir.GetFiles();
				foreach (var file in files)
				{
					try
					{
						// FileAttributes.Normal is only valid on its own, so any file carrying
						// other attributes such as ReadOnly is reset before Delete, which fails on
						// read-only files.
						if ((file.Attributes & FileAttributes.Normal) != FileAttributes.Normal)
							file.Attributes = FileAttributes.Normal;

						file.Delete();
					}
					catch (Exception err)
					{
						// Each file's failure is reported on its own, so one locked file does not
						// stop the rest from being deleted.
						Utils.HandleException(err);
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ClearCalibrationMeasurementGraph(double weight, int liftnr)
		{
			Utils45.LogFunctionCall(this, "ClearCalibrationMeasurementGraph");
			try
			{
				// The file name uses the SuggestFileNameMeasurement scheme with the weight in
				// millinewtons and the lift number. For example, 9.81 N and lift 2 give 9810 and
				// 2.
				var fullname = Path.Combine(this.machineParameters.CalResultsDir, BaseMeasurement.SuggestFileNameMeasurement(FromForceNewtontoMilliNewton(weight), liftnr));
				if (File.Exists(fullname))
				{
					if ((File.GetAttributes(fullname) & FileAttributes.Normal) != FileAttributes.Normal)
						File.SetAttributes(fullname, FileAttributes.Normal);

					File.Delete(fullname);
				}
				else
				{
					// A missing file is only traced, so deleting a measurement whose graph was
					// never written still succeeds.
					System.Diagnostics.Trace.WriteLine($"Measurement graph file with the full name '{fullname}' is not found");
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ShowMethodInfo()
		{
			Utils45.LogFunctionCall(this, "ShowMethodInfo");
			try
			{
				// The method's ToString text becomes the info panel; without a method the panel
				// keeps its earlier content.
				var method = this.calibration_measurements.calibrationmethod;
				if (method != null)
				{
					TextBlock textbox = new TextBlock()
					{
						Margin = new Thickness(10),
						TextWrapping = TextWrapping.Wrap,
						Text = method.ToString()
					};
					this.scrollCalibrationMethodInfo.Content = textbox;
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void measurement_unit_unmounted(object sender, EventArgs e)
		{
			Utils45.LogFunctionCall(this, "measurement_unit_unmounted");
			try
			{
				// The combo is collapsed and the placeholder shown on the UI thread; the event may
				// come from the tester's thread.
				Action act = delegate ()
				{
					this.comboSensorList.Visibility = Visibility.Collapsed;
					this.placeHolderMU.Content = this.Tester.GetUIElementNoMeasurementUnitMounted(this.placeHolderMU.Width, this.placeHolderMU.Height);
				};
				this.QueueInvoke(act);
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void active_sensorAssembly_changed(object sender, ActiveSensorAssemblyChangedEventArgs e)
		{
			Utils45.LogFunctionCall(this, "active_sensorAssembly_changed");
			try
			{
				// On a sensor change the stages are powered down first, and the held measurements
				// are saved against whatever assembly the tester reports at that moment. Then
				// everything is reloaded in the usual three-step order.
				Action act = delegate ()
				{
					try
					{
						this.ReducePowerToTheStages();
						this.SaveCalibrationData();
						this.LoadCalibrationData();
						this.LoadSensorControl();
						this.LoadCurrentAssembliesData();
					}
					catch (Exception err)
					{
						Utils.HandleException(err);
					}
				};
				this.QueueInvoke(act);
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private async void comboSensorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var functionName = Utils45.GetNameOfCallingFunction();
			Utils45.OperatorLogSend(this, "comboSensorList_SelectionChanged");
			// These locals are written inside the dispatcher action and read after it.
			// PerformInvokeDispatcherAction has to finish the action before proceed is checked.
			int selectedPosition = 0;
			IMeasurementUnit mu = null;
			bool proceed = false;
			TaskServices.PerformInvokeDispatcherAction(() =>
			{
				if (!(sender is ComboBox sensorcombo))
				{
					return;
				}
				if (!sensorcombo.IsLoaded)
				{
					// WriteLineIf with false never writes, so these early exits leave no trace
					// output.
					Trace.WriteLineIf(false, "Not acting because sensorcombo.IsLoaded == false");
					return;
				}
				if (!sensorcombo.IsEnabled)
				{
					Trace.WriteLineIf(false, "Not acting because sensorcombo.IsEnabled == false");
					return;
				}
				selectedPosition = sensorcombo.SelectedIndex;
				// An index of -1 means the selection was cleared, for example when ItemsSource is
				// replaced.
				if (selectedPosition == -1)
				{
					Trace.WriteLineIf(false, "Not acting because selectedPosition == -1");
					return;
				}
				mu = this.Tester.MeasurementUnit;
				if (mu == null)
				{
					Trace.WriteLineIf(false, "Not acting because there is no mu");
					return;
				}
				// Programmatic selections of the already active position end here, so no rotation
				// is triggered.
				if (selectedPosition == mu.PositionIndexActiveSensor)
				{
					Trace.WriteLineIf(false, "Not acting because the requested sensor is already selected");
					return;
				}
				proceed = true;
				// The combo stays disabled during the rotation so no second selection can start
				// another move.
				sensorcombo.IsEnabled = false;
			}, functionName + ", Prepare the sensor combo box for changing the sensor");
			if (!proceed)
			{
				return;
			}
			// The tester selects the sensor by position off the UI thread. Its
			// ActiveSensorAssemblyChanged event then triggers the full reload.
			await TaskServices.RunTask("UserControlCalibration.comboSensorList_SelectionChanged,rotate to the selected sensor", () => this.Tester.SelectSensorByPosition(selectedPosition, true)).ConfigureAwait(false);
			TaskServices.PerformInvokeDispatcherAction(() =>
			{
				if (sender is ComboBox sensorcombo)
				{
					var mu2 = mu;
					if (mu2 != null)
					{
						// Resets the combo to the position the tester actually reports, which
						// covers a rotation that failed or landed elsewhere.
						sensorcombo.SelectedIndex = mu.PositionIndexActiveSensor;
					}
					sensorcombo.IsEnabled = true;
				}
			}, functionName + ", Finalize the sensor combo box for changing the sensor");
		}

		private void ClearCalibrationMeasurementList()
		{
			var fcn = Utils45.GetNameOfCallingFunction();
			Utils45.LogFunctionCall(this, "ClearCalibrationMeasurementList");
			try
			{
				if (this.calibration_measurements == null)
					return;

				// Both lists are replaced by new empty BindingLists owned by the measurement set,
				// and the grids are rebound to fresh views over them.
				this.calmeaslist = null;
				this.temmeaslist = null;
				this.calibration_measurements.calibrationmeasurements = new BindingList<CalibrationMeasurement>();
				this.calibration_measurements.temperaturemeasurements = new BindingList<TemperatureMeasurement>();
				this.calmeaslist = this.calibration_measurements.calibrationmeasurements;
				this.temmeaslist = this.calibration_measurements.temperaturemeasurements;
				this.dvs_CalibrationMeasurements = null;
				this.dvs_CalibrationMeasurements = new global::Xceed.Wpf.DataGrid.DataGridCollectionViewSource() { AutoFilterMode = global::Xceed.Wpf.DataGrid.AutoFilterMode.And };
				this.dvs_CalibrationMeasurements.GroupDescriptions.Clear();
				// Calibration rows are grouped by setpoint value. Unlike
				// LoadCalibrationMeasurementList, no calculated columns and no sort are added
				// here.
				this.dvs_CalibrationMeasurements.GroupDescriptions.Add(new PropertyGroupDescription("setpointvalue"));
				this.dvs_CalibrationMeasurements.Source = this.calmeaslist;
				this.dbCalibrationMeasurements.ItemsSource = this.dvs_CalibrationMeasurements.View;
				this.dbCalibrationMeasurements.UpdateLayout();
				this.dvs_TemperatureMeasurements = null;
				this.dvs_TemperatureMeasurements = new global::Xceed.Wpf.DataGrid.DataGridCollectionViewSource() { AutoFilterMode = global::Xceed.Wpf.DataGrid.AutoFilterMode.And };
				this.dvs_TemperatureMeasurements.GroupDescriptions.Clear();
				this.dvs_TemperatureMeasurements.GroupDescriptions.Add(new PropertyGroupDescription("weightset"));
				this.dvs_TemperatureMeasurements.SortDescriptions.Clear();
				this.dvs_TemperatureMeasurements.SortDescriptions.Add(new SortDescription("weightset", ListSortDirection.Ascending));
				this.dvs_TemperatureMeasurements.Source = this.temmeaslist;
				this.dbTemperatureMeasurements.ItemsSource = this.dvs_TemperatureMeasurements.View;
				this.dbTemperatureMeasurements.UpdateLayout();
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void LoadCalibrationMeasurementList()
		{
			var functionname = Utils45.GetNameOfCallingFunction();
			Utils45.LogFunctionCall(this, "LoadCalibrationMeasurementList");
			try
			{
				this.calmeaslist = this.calibration_measurements.calibrationmeasurements;
				this.dvs_CalibrationMeasurements = null;
				this.dvs_CalibrationMeasurements = new global::Xceed.Wpf.DataGrid.DataGridCollectionViewSource() { AutoFilterMode = global::Xceed.Wpf.DataGrid.AutoFilterMode.And };
				this.dvs_CalibrationMeasurements.GroupDescriptions.Clear();
				this.dvs_CalibrationMeasurements.SortDescriptions.Clear();
				// Adds two unbound columns whose values come from the query handlers on each row:
				// the calibrated value and the temperature-corrected ADC.
				this.dvs_CalibrationMeasurements.ItemProperties.Add(UtilsXceed.GetColumnProperty(typeof(double), "calculated_value", this.calculated_value_QueryValue));
				this.dvs_CalibrationMeasurements.ItemProperties.Add(UtilsXceed.GetColumnProperty(typeof(double), "tempcorrec_value", this.column_tempfactor_QueryValue));
				this.dvs_CalibrationMeasurements.Source = this.calmeaslist;
				// Grouping and sorting by setpoint value place the lifts of one weight together in
				// ascending order.
				this.dvs_CalibrationMeasurements.GroupDescriptions.Add(new PropertyGroupDescription("setpointvalue"));
				this.dvs_CalibrationMeasurements.SortDescriptions.Add(new SortDescription("setpointvalue", ListSortDirection.Ascending));
				this.dbCalibrationMeasurements.ItemsSource = this.dvs_CalibrationMeasurements.View;
				this.dbCalibrationMeasurements.UpdateLayout();
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void LoadTemperatureMeasurentList()
		{
			var functionname = Utils45.GetNameOfCallingFunction();
			Utils45.LogFunctionCall(this, "LoadTemperatureMeasurentList");
			try
			{
				this.temmeaslist = this.calibration_measurements.temperaturemeasurements;
				this.dvs_TemperatureMeasurements = null;
				this.dvs_TemperatureMeasurements = new global::Xceed.Wpf.DataGrid.DataGridCollectionViewSource() { AutoFilterMode = global::Xceed.Wpf.DataGrid.AutoFilterMode.And };
				this.dvs_TemperatureMeasurements.GroupDescriptions.Clear();
				this.dvs_TemperatureMeasurements.GroupDescriptions.Add(new PropertyGroupDescription("weightset"));
				this.dvs_TemperatureMeasurements.SortDescriptions.Clear();
				this.dvs_TemperatureMeasurements.SortDescriptions.Add(new SortDescription("weightset", ListSortDirection.Ascending));
				this.dvs_TemperatureMeasurements.Source = this.temmeaslist;
				// The single calculated column holds the temperature-corrected ADC of each row,
				// from calculatedADC_value_QueryValue.
				this.dvs_TemperatureMeasurements.ItemProperties.Add(UtilsXceed.GetColumnProperty(typeof(double), "calculated_ADCvalue", this.calculatedADC_value_QueryValue));
				this.dbTemperatureMeasurements.ItemsSource = this.dvs_TemperatureMeasurements.View;
				this.dbTemperatureMeasurements.UpdateLayout();
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private bool WaitOnSensorStorageHasError(ISelfStorable selfStorableSensorAssembly)
		{
			// A null value, for example an assembly that does not implement ISelfStorable, counts
			// as an error, so callers skip the repository update.
			if (selfStorableSensorAssembly == null)
			{
				return true;
			}
			var error = false;
			WpfControlExtensions.QueueInvoke(() =>
			{
				new WindowModalPleaseWait(Window.GetWindow(this), WELRORA.CondorSigma.Resources.Please_wait_while_the_calibration_data_is_being_stored_in_the_sensors_eeprom,
				null).doAction(() => {
					try
					{
						// Store runs inside a modal please-wait window. An exception is reported
						// and sets the flag this method returns, so true means storing failed.
						selfStorableSensorAssembly.Store();
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
						error = true;
					}
				});
			});
			return error;
		}

		private bool CalculateCalibration()
		{
			Utils45.LogFunctionCall(this, "CalculateCalibration");
			try
			{
				var sensorassembly = this.Tester.CurrentlyActiveSensorAssembly;
				if (sensorassembly != null)
				{
					var sensor = sensorassembly.Sensor;

					if (sensor != null)
					{
						// The current data is captured as bytes before anything changes, so
						// UpdatePreviousCalibration can keep it as the previous calibration.
						var current_calibrationdata = sensor.CalibrationData;
						var current_temperaturecalibrationdata = sensor.TemperatureCalibrationData;
						var currentcaldata = current_calibrationdata?.GetByteArrayFromCalibrationData();
						var currenttemdata = current_temperaturecalibrationdata?.GetByteArrayFromCalibrationData();
						ICalibrationDataPolynominal sensor_calibrationdata = null;
						// Only polynomial data can take coefficients. Other data is replaced by a
						// new BaseCalibrationData on the sensor object here, before the operator
						// confirms anything.
						if (sensor.CalibrationData is ICalibrationDataPolynominal)
						{
							Trace.WriteLine("Calibration data already of polynomial type");
							sensor_calibrationdata = sensor.CalibrationData as ICalibrationDataPolynominal;
						}
						else
						{
							Trace.WriteLine("Create new calibration data, old data of multi segmented type.");
							sensor.CalibrationData = new BaseCalibrationData();
							sensor_calibrationdata = sensor.CalibrationData as ICalibrationDataPolynominal;
						}

						if (sensor_calibrationdata != null)
						{
							// The polynomial order limits the regression below; it gives order
							// plus one coefficients.
							var order = sensor_calibrationdata.GetCalibrationOrder();
							this.DetermineSetpointsAndAverages(out double[] comparers, out double[] avgs);
							// Two entries mean the zero point plus one weight. The gain is
							// comparer over average ADC and the offset is 0. For example, 10 N at
							// an average of 20000 counts gives a gain of 0.0005.
							if (comparers?.Length == 2)
							{
								// from V7.24, we determine the calibration differently for a 1 weight calibration
								var pcalarr = new double[comparers.Length];
								var dCalculated = new double[avgs.Length];
								pcalarr[0] = 0; // If a one weight calibration is done the offset should be set to 0.
								pcalarr[1] = comparers[1] / avgs[1];
								for (int coefnr = 0; coefnr < pcalarr.Length; coefnr++)
								{
									Trace.WriteLine("Coefficient Nr : " + coefnr + " value: " + pcalarr[coefnr]);
									for (int c = 0; c < avgs.Length; c++)
									{
										// Evaluates the polynomial at each average ADC: the sum of
										// coefficient k times average to the power k. The result
										// is traced beside the known weight as a bias check.
										dCalculated[c] = dCalculated[c] + pcalarr[coefnr] * Math.Pow(avgs[c], coefnr);
									}
								}
								for (int i = 0; i < avgs.Length - 1; i++)
								{
									Trace.WriteLine("Weight : " + comparers[i] + " Average : " + avgs[i] + " calculated weight: " + dCalculated[i] + " bias: " + (comparers[i] - dCalculated[i]));
								}
								if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
										WELRORA.CondorSigma.Resources.Calibration_coefficients_have_been_calculated_Should_the_coefficients_be_stored_in_the_sensor,
										MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, false))
								{
									// The new values are written to the sensor object; unlike the
									// regression branch, no previous-calibration bytes are
									// recorded here.
									sensor.SetCalibrationValues(pcalarr);

									// If storing in the sensor fails, the repository is not
									// updated and the caller does not reload.
									if (this.WaitOnSensorStorageHasError(sensorassembly as ISelfStorable))
									{
										return false;
									}

									sensor_calibrationdata.UpdateCalibrationTime();

									this.calibration_measurements.finishdatetime = DateTimeOffset.Now;
									this.sensor_setting.SSET_CalibrationChange = false;
									this.sensor_setting = this.repository.SetCalibrationMeasurementsFromSensorSetting(this.sensor_setting, sensorassembly, this.calibration_measurements);
									this.repository.SavePendingChanges();
									// Flags the newest history entry as a calibration change,
									// after the measurements have been saved.
									this.SetCalibrationChangeForHistory(sensorassembly);
									// A new snapshot makes later saves compare against the stored
									// state.
									this.calmeasxmlstring = StoreCalibrationMeasurementsToXMLString(this.calibration_measurements);

									return true;
								}
							}
							else if (comparers?.Length > 2)
							{
								// prepare the x,y arrays for the regression calculation
								var x = new double[comparers.Length];
								// Each column holds the powers 0 to order of one point's average
								// ADC. For example, with order 2 and an average of 1000 the column
								// is 1, 1000, 1000000, while x holds that point's comparer as the
								// value to fit.
								var reg_array = new double[order + 1, comparers.Length];
								var std_dev = new double[comparers.Length];
								for (int i = 0; i < comparers.Length; i++)
								{
									// first row
									reg_array[0, i] = 1;
									var cur_avgadc = avgs[i];
									for (int c = 1; c <= order; c++)
									{
										// next row
										reg_array[c, i] = cur_avgadc;
										cur_avgadc = cur_avgadc * avgs[i];
									}
									// prepare y axis
									x[i] = comparers[i];
									if (comparers[i] == 0) // don't use a weight of 0 in the regression calculation
									{
										// The zero point, always at index 0 from
										// DetermineSetpointsAndAverages, gets the largest possible
										// deviation. The other points use 1 over their average
										// ADC.
										std_dev[i] = double.MaxValue;
									}
									else
									{
										std_dev[i] = 1 / avgs[i];
									}
								}
								var regress = new LinearRegression();
								// A false status skips storing, and the method returns false
								// without a message.
								var status = regress.Regress(x, reg_array, std_dev);
								Trace.WriteLine("Regression performed. Status: " + status);
								if (status)
								{
									var calarr = regress.C;
									var dCalculated = new double[avgs.Length];
									for (int coefnr = 0; coefnr < calarr.Length; coefnr++)
									{
										if (coefnr == 0)
											calarr[coefnr] = 0;
										Trace.WriteLine("Coefficient Nr : " + coefnr + " value: " + calarr[coefnr]);
										for (int c = 0; c < avgs.Length; c++)
										{
											dCalculated[c] = dCalculated[c] + calarr[coefnr] * Math.Pow(avgs[c], coefnr);
										}
									}
									// and show the bias
									for (int i = 0; i < avgs.Length - 1; i++)
									{
										Trace.WriteLine("Weight : " + comparers[i] + " Average : " + avgs[i] + " calculated weight: " + dCalculated[i] + " bias: " + (comparers[i] - dCalculated[i]));
									}

									if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
											WELRORA.CondorSigma.Resources.Calibration_coefficients_have_been_calculated_Should_the_coefficients_be_stored_in_the_sensor,
											MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, false))
									{
										// Keeps the pre-calibration bytes as the previous
										// calibration, asking first if one is already stored.
										UpdatePreviousCalibration(currentcaldata, currenttemdata);

										sensor.SetCalibrationValues(calarr);

										if (this.WaitOnSensorStorageHasError(sensorassembly as ISelfStorable))
										{
											return false;
										}

										sensor_calibrationdata.UpdateCalibrationTime();

										this.calibration_measurements.finishdatetime = DateTimeOffset.Now;
										this.sensor_setting = this.repository.SetCalibrationMeasurementsFromSensorSetting(this.sensor_setting, sensorassembly, this.calibration_measurements);
										this.sensor_setting.SSET_CalibrationChange = false;
										this.repository.SavePendingChanges();
										this.SetCalibrationChangeForHistory(sensorassembly);
										this.calmeasxmlstring = StoreCalibrationMeasurementsToXMLString(this.calibration_measurements);

										return true;
									}
								}
							}
							else
							{
								// Reached when the measurement list is empty or missing, because
								// then no comparers are produced.
								Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
									WELRORA.CondorSigma.Resources.No_calibration_results_available,
									MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, false);
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
			return false;
		}

		private void SetCalibrationChangeForHistory(ISensorAssembly sensorAssembly)
		{
			// Only the last history entry is flagged; an empty or null history changes nothing.
			var list = this.repository.GetCalibrationHistory(sensorAssembly);
			var lastHistoryItem = list?.LastOrDefault();
			if (lastHistoryItem != null)
			{
				lastHistoryItem.SHIS_CalibrationChange = true;
				this.repository.SavePendingChanges();
			}
		}

		private bool CalculateSegmentedCalibration()
		{
			var functionName = Utils45.GetNameOfCallingFunction();
			Utils45.LogFunctionCall(this, "CalculateSegmentedCalibration");
			try
			{
				var sensorassembly = this.Tester.CurrentlyActiveSensorAssembly;
				if (sensorassembly != null)
				{
					var sensor = sensorassembly.Sensor;

					if (sensor != null)
					{
						var current_calibrationdata = sensor.CalibrationData;
						var current_temperaturecalibrationdata = sensor.TemperatureCalibrationData;
						var currentcaldata = current_calibrationdata?.GetByteArrayFromCalibrationData();
						var currenttemdata = current_temperaturecalibrationdata?.GetByteArrayFromCalibrationData();
						SensorCalibrationDataWithMultipleSegments segmentedcaldata = null;

						// Missing measurements become an empty array, so the check below shows the
						// "at least 2 weights" message instead of failing on null.
						this.DetermineSetpointsAndAverages(out double[] comparers, out double[] avgs);
						if (comparers == null)
						{
							comparers = new double[0];
						}
						var noOfsetpoints = comparers.Length;
						var comparerList = comparers.ToList();
						// The ordered sequence is lazy; ElementAt sorts again on each call, so
						// each segment step uses ascending comparer order.
						var comparerOrderedList = comparers.OrderBy((w) => { return w; });
						try
						{
							// comparers includes the zero point, so a single measured setpoint
							// already makes 2 and passes this check.
							if (noOfsetpoints > 1)
							{
								var startStopSegementLowestcomparer = comparerOrderedList.ElementAt(0);
								// IndexOf finds the first equal comparer, so two setpoints with
								// the same average comparer both map to the first one's ADC
								// average.
								var indexCurStart = comparerList.IndexOf(startStopSegementLowestcomparer);
								var startStopSegementLowestcomparerAverage = avgs[indexCurStart];
								segmentedcaldata = new SensorCalibrationDataWithMultipleSegments();
								for (int i = 1; i < noOfsetpoints; i++)
								{
									var startStopSegementHigherComparer = comparerOrderedList.ElementAt(i);
									var indexCurStop = comparerList.IndexOf(startStopSegementHigherComparer);
									var startStopSegementHigherComparerAverage = avgs[indexCurStop];

									if (startStopSegementHigherComparerAverage > startStopSegementLowestcomparerAverage)
									{
										// Each segment is the straight line between two
										// neighbouring points. For example, (0 N, 0 counts) to (10
										// N, 20000 counts) gives Factor1 0.0005 and Factor0 0.
										// Then (10 N, 20000) to (20 N, 41000) gives Factor1 about
										// 0.000476 and Factor0 about 0.476.
										SingleSensorCalibrationDataSegment segment = new SingleSensorCalibrationDataSegment
										{
											StartADCount = Convert.ToInt32(Math.Round(startStopSegementLowestcomparerAverage, 0)),
											StopADCount = Convert.ToInt32(Math.Round(startStopSegementHigherComparerAverage, 0)),
											Factor1 = (startStopSegementHigherComparer - startStopSegementLowestcomparer) / (startStopSegementHigherComparerAverage - startStopSegementLowestcomparerAverage)
										};
										segment.Factor0 = startStopSegementLowestcomparer - (segment.Factor1 * startStopSegementLowestcomparerAverage);

										Trace.WriteLine("Show segment data: " + segment.ToString());

										segmentedcaldata.Segments.Add(segment);
										// The upper end becomes the start of the next segment, so
										// the segments share their ADC boundaries.
										startStopSegementLowestcomparer = startStopSegementHigherComparer;
										startStopSegementLowestcomparerAverage = startStopSegementHigherComparerAverage;
									}
									else
									{
										// Equal averages would divide by zero, and a falling
										// average would give a negative slope. Both throw, and the
										// inner catch reports this and returns false.
										if (startStopSegementHigherComparerAverage == startStopSegementLowestcomparerAverage)
										{
											throw new CalibrationException("The previous and current average ADC values can not be the same! Prev average ADC: " + startStopSegementLowestcomparerAverage + " Current average ADC: " + startStopSegementHigherComparerAverage, ApplicationErrors.ADCountsForForceSensorNotTrusted);
										}
										else
										{
											throw new CalibrationException("Unexpected decline in average ADC. Prev weight: " + startStopSegementLowestcomparer + " Current Weight: " + startStopSegementHigherComparer + " Prev average ADC: " + startStopSegementLowestcomparerAverage + " Current average ADC: " + startStopSegementHigherComparerAverage, ApplicationErrors.UnexpectedDeclineInADCValues);
										}
									}
								}
							}
							else
							{
								Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
									WELRORA.CondorSigma.Resources.Multisegmented_calibration_requires_at_least_2_weights_Make_sure_to_add_an_additional_weight,
									WELRORA.CondorSigma.Resources.Title_calibration_error,
									MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, false);
								return false;
							}
							if (segmentedcaldata != null)
							{
								// The default answer here is No, where the polynomial paths
								// default to Yes.
								if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
										WELRORA.CondorSigma.Resources.Calibration_coefficients_have_been_calculated_Should_the_coefficients_be_stored_in_the_sensor,
										MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
								{
									segmentedcaldata.LastCalibrationTime = DateTime.Now;

									UpdatePreviousCalibration(currentcaldata, currenttemdata);

									// The whole sensor data object is replaced by the segmented
									// one, whatever type it was before.
									sensor.CalibrationData = segmentedcaldata;
									System.Diagnostics.Trace.WriteLine("Sensor calibration data has been set" + sensor.CalibrationData.ToString());
									if (this.WaitOnSensorStorageHasError(sensorassembly as ISelfStorable))
									{
										return false;
									}
									// The calibration time is refreshed once storing in the sensor
									// has succeeded.
									segmentedcaldata.UpdateCalibrationTime();

									this.calibration_measurements.finishdatetime = DateTimeOffset.Now;
									this.sensor_setting = this.repository.SetCalibrationMeasurementsFromSensorSetting(this.sensor_setting, sensorassembly, this.calibration_measurements);
									this.sensor_setting.SSET_CalibrationChange = false;
									this.repository.SavePendingChanges();
									this.SetCalibrationChangeForHistory(sensorassembly);

									this.calmeasxmlstring = StoreCalibrationMeasurementsToXMLString(this.calibration_measurements);

									return true;
								}
							}
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
			return false;
		}

		private double DetermineCalibrationADC(double adccounts, double tempadc)
		{
			// The field is read once into a local so a reload between the check and the call
			// cannot swap it.
			var curtempdata = this.curtemdata;
			if (curtempdata == null)
			{
				// Without temperature data the raw ADC count is used unchanged.
				return adccounts;
			}
			else
			{
				return curtempdata.ApplyCalibration(adccounts, tempadc);
			}
		}

		private void DetermineSetpointsAndAverages(out double[] comparers, out double[] avgs)
		{
			comparers = null;
			avgs = null;
			var measlist = this.calibration_measurements.calibrationmeasurements;
			if (measlist != null)
			{
				if (measlist.Count > 0)
				{
					// Distinct setpoints keep the order of their first appearance in the list; the
					// regression and segment code do not depend on that order.
					var setpointvalues = measlist.Select((meas) => meas.setpointvalue).Distinct().ToArray();
					if (setpointvalues != null)
					{
						// add extra one for 0 comparer
						var nrofsetpoints = setpointvalues.Length + 1;
						comparers = new double[nrofsetpoints];
						avgs = new double[nrofsetpoints];
						int si = 1;
						comparers[0] = 0;
						avgs[0] = 0;
						foreach (double setpointval in setpointvalues)
						{
							// determine comparer average for each setpoint value
							var comps = from meas in measlist where meas.setpointvalue == setpointval select meas.compvalue;
							// Each setpoint's comparer and corrected ADC values are averaged over
							// all its lifts. For example, comparers 9.8 and 10.2 with ADCs 19990
							// and 20010 give 10 and 20000 at that index.
							comparers[si] = comps.Average();
							// determine ADC average for each setpoint value
							var adcs = from meas in measlist where meas.setpointvalue == setpointval select DetermineCalibrationADC(meas.ADC, meas.temperatureADC);
							avgs[si] = adcs.Average();
							si++;
						}
					}
				}
			}
		}

		private void DetermineTempADCandForceADCAverages(out double[] averagedTemperatureADCs, out double[] normalisedAveragedForceADCs, out double[] averagedForceADCs)
		{
			var temmeaslist = this.calibration_measurements.temperaturemeasurements;

			// With no temperature measurements all three outputs are null;
			// ButtonCalculateTemp_Click turns that into a calibration error.
			if (UtilsManaged.Utils.IsNullOrEmpty(temmeaslist))
			{
				averagedTemperatureADCs = null;
				normalisedAveragedForceADCs = null;
				averagedForceADCs = null;
				return;
			}

			CalibrationHelpers.DetermineTempADCandForceADCAverages(temmeaslist, out averagedTemperatureADCs, out normalisedAveragedForceADCs, out averagedForceADCs);
		}
		private int FromForceNewtontoMilliNewton(double force)
		{
			// Converts newtons to millinewtons, truncating toward zero: 1.2345 N becomes 1234. A
			// value beyond the int range is traced and the OverflowException is rethrown.
			double valueInMilliNewtons = force * 1000;
			try
			{
				return Convert.ToInt32(Math.Truncate(valueInMilliNewtons));
			}
			catch (OverflowException)
			{
				Trace.WriteLine($"OverFlowException in {nameof(FromForceNewtontoMilliNewton)}({force})");
				throw;
			}
		}

		private void ProcessMeasurementResult(IMeasurement measurement, int liftnr, double setpointvalue, double comparer, double factor, string weighset)
		{
			Utils45.LogFunctionCall(this, "ProcessMeasurementResult");
			if (measurement == null)
				return;
			try
			{
				var bondtestermethod = (measurement as IMeasurementRequiringBondTester).Method;
				if (bondtestermethod != null)
				{
					var setpoint = 0d;
					// A force-gauge method records the requested setpoint. Weight-based methods
					// record the comparer, the known weight, as the setpoint.
					if (bondtestermethod is IMethodForceGaugeCalibration)
					{
						setpoint = setpointvalue;
					}
					else
					{
						setpoint = comparer;
					}
					// Pre-lifts are not stored. With 2 pre-lifts, lift 3 is stored as lift 1,
					// since nroflifts is liftnr minus nrofprelifts.
					if (liftnr > this.calibration_measurements.nrofprelifts)
					{
						Utils.ReportProgress("storing calibration measurement");
						var testlist = measurement.TestResults;
						if (testlist != null)
						{
							foreach (var testresult in testlist)
							{
								// Only peak-force results are recorded; any other result type of
								// the measurement is ignored.
								if (testresult is TestResultSingleDouble doubleresult && (doubleresult.TestResultType == TestResultType.ForcePeakValue))
								{
									string setSerialNr = string.Empty, fileName = string.Empty;
									int nroflifts = 0;
									if (this.temperaturemode)
									{
										// Without an assembly on the measurement the run label,
										// lift number and file name stay empty or zero. The row is
										// still added.
										if ((measurement as IMeasurementRequiringBondTester).SensorAssembly != null)
										{
											// Runs are numbered from the count of existing groups,
											// so with 2 runs already present the new rows are
											// labelled "Run 3".
											setSerialNr = "Run " + (this.nrtemperatureruns + 1);
											nroflifts = liftnr - this.calibration_measurements.nrofprelifts;
											fileName = Path.Combine(this.machineParameters.CalResultsDir, BaseMeasurement.SuggestFileNameMeasurement(FromForceNewtontoMilliNewton(setpointvalue), nroflifts));
										}
										Action act11 = delegate ()
										{
											try
											{
												var calibrationMeasurement = this.calibration_measurements.AddTemperatureMeasurement(setpoint, comparer, factor, setSerialNr, nroflifts, doubleresult.Value,
												(measurement as IMeasurementRequiringBondTester).SensorTemperature, (measurement as IMeasurementRequiringBondTester).SensorTemperatureADC);

												this.dbTemperatureMeasurements.BringItemIntoView(calibrationMeasurement);
												this.dbTemperatureMeasurements.CurrentItem = calibrationMeasurement;
												this.dbTemperatureMeasurements.SelectedItem = calibrationMeasurement;
												// The grid is moved to the new row so the operator
												// sees each lift as it arrives.
												this.dbTemperatureMeasurements.SelectedIndex = this.dvs_TemperatureMeasurements.View.CurrentPosition;

												// The full measurement is written as XML under the
												// graph file name that
												// ClearCalibrationMeasurementGraph deletes later.
												XmlUtils.XmlWriteWithTypeInfoFile(fileName, "Measurement", measurement as IXmlSerializable);
											}
											catch (Exception err)
											{
												Utils.HandleException(err);
											}
										};
										// Invoke blocks this worker thread until the UI has added
										// the row, so rows appear in lift order before the next
										// lift starts.
										this.Dispatcher.Invoke(DispatcherPriority.Background, act11);
									}
									else
									{
										nroflifts = liftnr - this.calibration_measurements.nrofprelifts;
										setSerialNr = weighset;
										// The file name uses the requested setpoint in
										// millinewtons, not the recorded setpoint.
										fileName = Path.Combine(this.machineParameters.CalResultsDir, BaseMeasurement.SuggestFileNameMeasurement(FromForceNewtontoMilliNewton(setpointvalue), nroflifts));

										Action act = delegate ()
										{
											try
											{
												var calibrationMeasurement = this.calibration_measurements.AddCalibrationMeasurement(setpoint, comparer, factor, setSerialNr, nroflifts, doubleresult.Value,
													(measurement as IMeasurementRequiringBondTester).SensorTemperature, (measurement as IMeasurementRequiringBondTester).SensorTemperatureADC);

												this.dbCalibrationMeasurements.BringItemIntoView(calibrationMeasurement);
												this.dbCalibrationMeasurements.CurrentItem = calibrationMeasurement;
												this.dbCalibrationMeasurements.SelectedItem = calibrationMeasurement;
												this.dbCalibrationMeasurements.SelectedIndex = this.dvs_CalibrationMeasurements.View.CurrentPosition;

												XmlUtils.XmlWriteWithTypeInfoFile(fileName, "Measurement", measurement as IXmlSerializable);
											}
											catch (Exception err)
											{
												Utils.HandleException(err);
											}
										};
										this.Dispatcher.Invoke(DispatcherPriority.Background, act);
									}
								}
							}
						}
						// Saves after each processed lift, so measurements survive a run that is
						// stopped or fails later.
						this.SaveCalibrationData();
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void calculated_value_QueryValue(object sender, global::Xceed.Wpf.DataGrid.DataGridItemPropertyQueryValueEventArgs e)
		{
			// A null value leaves the cell empty when the row is of another type or no calibration
			// data is loaded.
			e.Value = null;
			var item = e.Item as CalibrationMeasurement;
			if (item != null)
			{
				var curtempdata = this.curtemdata;
				if (curtempdata != null)
				{
					// With temperature data, the raw ADC is first temperature-corrected and then
					// converted with the sensor's calibration.
					e.Value = this.curcaldata.ApplyCalibration(curtempdata.ApplyCalibration(item.ADC, item.temperatureADC));
				}
				else
				{
					var curcaldata = this.curcaldata;
					if (curcaldata != null)
					{
						e.Value = curcaldata.ApplyCalibration(item.ADC);
					}
				}
			}
		}

		private void calculatedADC_value_QueryValue(object sender, global::Xceed.Wpf.DataGrid.DataGridItemPropertyQueryValueEventArgs e)
		{
			e.Value = null;
			var item = e.Item as TemperatureMeasurement;
			if (item != null)
			{
				var curtempdata = this.curtemdata;
				if (curtempdata != null)
				{
					// Shows the temperature-corrected ADC. Rows stay empty without temperature
					// data.
					e.Value = curtempdata.ApplyCalibration(item.ADC, item.temperatureADC);
				}
			}
		}

		private void column_tempfactor_QueryValue(object sender, global::Xceed.Wpf.DataGrid.DataGridItemPropertyQueryValueEventArgs e)
		{
			e.Value = null;
			var item = e.Item as CalibrationMeasurement;
			if (item != null)
			{
				var curtempdata = this.curtemdata;
				if (curtempdata != null)
				{
					// The same correction as the temperature grid, applied to calibration rows; it
					// is the ADC that DetermineCalibrationADC averages.
					e.Value = curtempdata.ApplyCalibration(item.ADC, item.temperatureADC);
				}
			}
		}

		private void comboCalibrationTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "comboCalibrationTypes_SelectionChanged");
			try
			{
				// Ignores selection changes raised while the combo is not loaded, such as during
				// binding setup.
				if (this.comboCalibrationTypes.IsLoaded)
				{
					var sensorassembly = this.Tester.CurrentlyActiveSensorAssembly;
					if (sensorassembly != null)
					{
						// Reads the type from the measurement set, which the combo is bound to, so
						// it already holds the new selection.
						var selectedtype = this.calibration_measurements.calibrationtype;
						var forcegaugemethod = this.calibration_measurements.calibrationmethod is IMethodForceGaugeCalibration;
						// only make decision to change methods when a correct method is not used
						if (((selectedtype == CalibrationTypes.FromKg) && forcegaugemethod) ||
						((selectedtype == CalibrationTypes.Segmented) && !forcegaugemethod))
						{
							// Asks only when the chosen type does not fit the method: FromKg with
							// a force-gauge method, or Segmented without one.
							if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
								string.Format(WELRORA.CondorSigma.Resources.F2_the_calibration_type_does_not_correspond_to_the_method, selectedtype, this.calibration_measurements.calibrationmethod.GetType().Name),
								MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
							{
								// Yes discards the current measurements. A fresh set of the chosen
								// type is built, and the cleared snapshot makes the next save
								// write it.
								this.calmeasxmlstring = string.Empty;

								this.calibration_measurements = new CalibrationMeasurements(this.machineParameters.CurrentUser, this.repository);
								this.calibration_measurements.InitCalibrationMeasurements(sensorassembly, selectedtype, this.machineParameters.AvailableMethodTypes);
								this.calibration_measurements.SetCalibrationTarget(this.Tester.AccuracyInBits);
								this.PreparedatagridAndSliders();
								this.ShowMethodInfo();
								this.LoadCalibrationMeasurementList();
								this.ReducePowerToTheStages();
							}
							else
							{
								// No reloads from the repository, which restores the stored type
								// and measurements.
								this.LoadCurrentAssembliesData();
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void LaunchWindow<T>(IList<T> measurements, ENReportModes reportMode) where T : CalibrationMeasurement
		{
			// PreviousCalibrationData is swapped only for this report and restored in finally, so
			// a history choice made here is never kept.
			var backup = this.calibration_measurements.PreviousCalibrationData;
			try
			{
				if (this.CheckBoxUseHistory.IsChecked.GetValueOrDefault())
				{

					var window = new WindowPreviousCalibrationForSensor(Window.GetWindow(this), this.Tester.CurrentlyActiveSensorAssembly);
					window.ShowDialog();
					// WindowPreviousCalibrationForSensor returns its choice through a static
					// property; null keeps the current previous data.
					if (WindowPreviousCalibrationForSensor.CalibrationData != null)
					{
						this.calibration_measurements.PreviousCalibrationData = WindowPreviousCalibrationForSensor.CalibrationData;
					}
				}

				Mouse.OverrideCursor = Cursors.Wait;
				PrintCalibrationReport printer = new PrintCalibrationReport();
				printer.Initialize(Window.GetWindow(this), this.Tester, this.repository, this.machineParameters, this.machineParameters, this.machineParameters.CurrentUser, this.calibration_measurements, measurements, this.showprevious);

				if (reportMode == ENReportModes.Edit)
				{
					// The wait cursor is cleared before the editor opens because the editor is
					// interactive; the other modes clear it in finally.
					Mouse.OverrideCursor = null;
					printer.LoadReportEditor();
				}
				else if (reportMode == ENReportModes.Print)
				{
					printer.LoadPrinterPreview();
				}
				else // ENReportModes.Export
				{
					printer.ExportReportData(false);
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
			finally
			{
				this.calibration_measurements.PreviousCalibrationData = backup;
				Mouse.OverrideCursor = null;
			}
		}

		private void SetCalibrationMode()
		{
			Utils45.LogFunctionCall(this, "SetCalibrationMode");
				// Both calls go to the tester, which callers run off the UI thread: calibration
				// mode first, then the sensor filter.
				this.Tester.EnableCalibrationMode(true, true);
				this.Tester.ApplySensorFilter(true);
		}

		private void UnsetCalibrationMode()
		{
			Utils45.LogFunctionCall(this, "UnsetCalibrationMode");
				this.Tester.EnableCalibrationMode(false, true);
				this.Tester.ApplySensorFilter(false);
		}

		private Func<Task> RunCalibrationMethod(IMethodCalibration calmethod)
		{
			// Returns the run as a delegate that the tester's PerformActionAsync executes.
			// RunningCalibration is set at once so the stop button and the lift loop share one
			// flag.
			return new Func<Task>(async () => {
				this.RunningCalibration = true;
				bool addWeightPerformed = false;
				var sensorAssembly = this.Tester.CurrentlyActiveSensorAssembly;

				try
				{
					Utils45.GetNameOfCallingFunction();
					if (sensorAssembly == null || !sensorAssembly.IsValid())
					{
						throw new CalibrationException($"No sensor available or sensor not valid", ApplicationErrors.NoValidSensorAvailable);
					}

					// Binds the measurement set to the active assembly before any lift is
					// recorded.
					this.calibration_measurements.Set(sensorAssembly);
					this.SetCalibrationMode();

					double? setpointvalue = null;
					var comparer = 0d;
					var compensation = 1d;
					string weightset = null;
					var formatter = new FormatterForceToUserPreference();
					double maxForce = sensorAssembly.GetForceRange();
					// A zero force range means no configured range fits the sensor, so no setpoint
					// can be derived and the run stops with a configuration error.
					if (maxForce == 0)
					{
						throw new CalibrationException($"Current sensor {sensorAssembly.Sensor?.SerialNumber} has a maximum force of {formatter.Convert(sensorAssembly.Sensor?.MaxValue, typeof(string), null, UnitForcePreset.Culture)} {UnitForcePreset.UnitInBrackets}. This maximum force is not supported for the currently available force ranges. Please adjust the maximum force or make a requirement to add a new force range to the available ranges.", ApplicationErrors.ConfigurationError);
					}

					comparer = maxForce;
					// In temperature mode every lift targets the full range. A force-gauge method
					// gets a setpoint of 100; other methods use the maximum force.
					if (this.temperaturemode)
					{
						if (this.calibration_measurements.calibrationmethod is IMethodForceGaugeCalibration method)
						{
							setpointvalue = 100;
							method.SetSetPointValue((double)setpointvalue);
						}
						else
						{
							setpointvalue = maxForce;
						}
					}
					else
					{
						// Normal runs take setpoint, compensation and weight-set from the method,
						// and a null setpoint skips all lifts.
						calmethod.GetSetPointValue(this.Tester, out setpointvalue, out compensation, out weightset);
					}
					// Tool protection is turned off before the lifts; this delegate does not turn
					// it back on.
					this.Tester.DisableToolProtection();
					if (setpointvalue.HasValue)
					{
						// measure preliftvalues (if requested)
						var calmeaslist = this.calibration_measurements.nrofprelifts;
						calmethod.Init();
						// Runs pre-lifts and lifts in one loop: with 2 pre-lifts and 5 lifts there
						// are 7 runs, and runs 1 and 2 pass true as the pre-lift flag.
						for (int cp = 1; cp <= this.calibration_measurements.nroflifts + calmeaslist; cp++)
						{
							// Stopping from the UI or an abort on the tester ends the loop before
							// the next lift.
							if (!this.RunningCalibration || this.Tester.AbortInProgress)
								break;

							var measuretuple = default(Tuple<bool, IMeasurement>);
							if (cp <= calmeaslist)
							{
								measuretuple = await this.Tester.ExecMethodAsync(calmethod, true, false, false).ConfigureAwait(false);
							}
							else
							{
								measuretuple = await this.Tester.ExecMethodAsync(calmethod, false, false, false).ConfigureAwait(false);
							}

							var measurement = measuretuple?.Item2;

							if (measurement != null)
							{
								measurement.Calculate(false);

								if (!this.temperaturemode)
								{
									// After each lift the method gives the comparer and weight-set
									// to record. In temperature mode the comparer stays at the
									// maximum force.
									calmethod.GetComparerAndWeighset(out comparer, out weightset, out var _);
								}
								this.ProcessMeasurementResult(measurement, cp, setpointvalue.Value, comparer, compensation, weightset);
							}
						}

						// Init runs before and after the loop, so the method starts and ends each
						// run from its initial state.
						calmethod.Init();
						addWeightPerformed = true;
					}
				}
				finally
				{
					// The final save and snapshot happen only when the loop finished without a
					// stop. A stopped run still keeps every lift already saved by
					// ProcessMeasurementResult.
					if (this.RunningCalibration && addWeightPerformed)
					{
						this.sensor_setting = this.repository.SetCalibrationMeasurementsFromSensorSetting(this.sensor_setting, sensorAssembly, this.calibration_measurements);
						this.sensor_setting.SSET_CalibrationChange = false;
						this.repository.SavePendingChanges();
						this.calmeasxmlstring = StoreCalibrationMeasurementsToXMLString(this.calibration_measurements);
						Utils.ReportProgress("Add weight finished, calibration measurements are saved");
						addWeightPerformed = false;
					}
					// Cleared in finally, so exceptions, including the configuration errors above,
					// still end the running state before they propagate.
					this.RunningCalibration = false;
				}
			});
		}

		private async Task PerformCalibrationAsync(IMethodCalibration calMethod, CancellationToken cancel)
		{
			// The parent window is set on the UI thread because the method may show dialogs during
			// the run.
			Application.Current.Dispatcher.Invoke(() =>
			{
				calMethod.SetParentWindow(Window.GetWindow(this));
			});

			// Casts the tester to IWrapAroundJoystick, which it must implement, and runs the
			// calibration delegate through it with the cancellation token.
			await Task.Run(() => ((IWrapAroundJoystick)this.Tester).PerformActionAsync(this.RunCalibrationMethod(calMethod), cancel));
		}

		private static void CollapseAllContextMenuItems(ContextMenu menu)
		{
			// Each item is cast to MenuItem, so these menus must contain only MenuItem entries.
			foreach (MenuItem item in menu.Items)
			{
				item.Visibility = Visibility.Collapsed;
			}
		}

		private static void UncollapseAllContextMenuItems(ContextMenu menu)
		{
			foreach (MenuItem item in menu.Items)
			{
				item.Visibility = Visibility.Visible;
			}
		}

		private string FromForcetoString(double weight)
		{
			var usersettings = this.machineParameters.CurrentUser;
			// The force is converted to a mass string in the user's culture, or in the invariant
			// culture when no user or culture is set.
			if ((usersettings != null) && (usersettings.Culture != null))
			{
				var conv_weight = new CalculateFromForcetoMassToUserPreference().Convert(weight, typeof(double), null, usersettings.Culture);
				if ((conv_weight != null) && (conv_weight.GetType() == typeof(double)))
				{
					return new FormatterMassToUserPreference().Convert((double)conv_weight, typeof(string), null, usersettings.Culture).ToString();
				}
			}
			else
			{
				var conv_weight = new CalculateFromForcetoMassToUserPreference().Convert(weight, typeof(double), null, CultureInfo.InvariantCulture);
				if ((conv_weight != null) && (conv_weight.GetType() == typeof(double)))
				{
					return new FormatterMassToUserPreference().Convert((double)conv_weight, typeof(string), null, CultureInfo.InvariantCulture).ToString();
				}
			}
			// Returns an empty string when the converter does not produce a double.
			return string.Empty;
		}

		#region UserControlButtons
		private void buttonStopCalibration_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "buttonStopCalibration_Click");
			try
			{
				// Clears the loop flag and aborts the tester, so both the current lift and the
				// loop stop.
				this.RunningCalibration = false;
				this.Tester.Abort(false);
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ButtonPrint_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonPrint_Click");
			try
			{
				// Saves first so the report reads the same measurements as the repository.
				this.SaveCalibrationData();
				this.LaunchWindow(this.calibration_measurements.calibrationmeasurements, ENReportModes.Print);
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ButtonExport_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonExport_Click");
			try
			{
				this.SaveCalibrationData();
				// whole list is supplied to see what has previously been tested, sorting is done in printclass itself
				this.LaunchWindow(this.calibration_measurements.calibrationmeasurements, ENReportModes.Export);
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ButtonEdit_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonEdit_Click");
			try
			{
				this.SaveCalibrationData();
				// whole list is supplied to see what has previously been tested, sorting is done in printclass itself
				this.LaunchWindow(this.calibration_measurements.calibrationmeasurements, ENReportModes.Edit);
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ButtonMethodSettings_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonMethodSettings_Click");
			try
			{
				if (this.calibration_measurements != null)
				{
					var method = this.calibration_measurements.calibrationmethod;
					if (method != null)
					{
						// The method's settings are kept as a string so a cancelled edit can
						// restore them exactly.
						var preMethod = this.repository.MethodSettingtoString(method);

						var done = SPCModel.SPCModel.ShowMethodSettingsControl(method);
						// Any result other than true counts as cancelled, and the method is
						// rebuilt from the saved string.
						if (!done.GetValueOrDefault())
						{
							this.calibration_measurements.calibrationmethod = null;
							this.calibration_measurements.calibrationmethod = this.repository.GetMethodSettingFromString(preMethod);
						}

						this.ShowMethodInfo();
						// The method may have changed, so the info panel and the bound settings
						// are refreshed.
						this.PreparedatagridAndSliders();
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void UpdatePreviousCalibration(byte[] previouscalibration, byte[] previoustemperaturecalibration)
		{
			// Asks only when a previous calibration of a kind passed in is already stored. Without
			// that question the oldest previous calibration is kept.
			if ((previouscalibration != null && this.calibration_measurements.PreviousCalibrationData != null) ||
				(previoustemperaturecalibration != null && this.calibration_measurements.PreviousTemperatureCalibrationData != null))
			{
				if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
						WELRORA.CondorSigma.Resources.Calibration_Overwrite_Previous_Calibration,
					MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
				{
					// A Yes clears both stored kinds, but only the kinds passed non-null are
					// refilled below.
					if (this.calibration_measurements.PreviousCalibrationData != null)
					{
						this.calibration_measurements.PreviousCalibrationData = null;
					}
					if (this.calibration_measurements.PreviousTemperatureCalibrationData != null)
					{
						this.calibration_measurements.PreviousTemperatureCalibrationData = null;
					}
				}
			}

			// Fills an empty slot with the bytes taken before this calibration. For example, a
			// first calibration stores the factory data as previous.
			if (previouscalibration != null && this.calibration_measurements.PreviousCalibrationData == null)
			{
				this.calibration_measurements.PreviousCalibrationData = previouscalibration;
			}
			if (previoustemperaturecalibration != null && this.calibration_measurements.PreviousTemperatureCalibrationData == null)
			{
				this.calibration_measurements.PreviousTemperatureCalibrationData = previoustemperaturecalibration;
			}
		}

		private void ButtonCalculate_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonCalculate_Click");
			try
			{
				bool caldone = false;

				// The multisegment flag, set by the checkbox or by the method, chooses between
				// polynomial and segmented calculation.
				if (!this.calibration_measurements.multisegment)
				{
					caldone = this.CalculateCalibration();
				}
				else
				{
					caldone = this.CalculateSegmentedCalibration();
				}

				if (caldone)
				{
					// After a successful calculation the calculated column is shown and everything
					// is reloaded so it uses the new sensor data.
					this.column_calculated.Visible = true;
					this.LoadCalibrationData();
					this.LoadSensorControl();
					this.LoadCurrentAssembliesData();
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ButtonCalculateTemp_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonCalculateTemp_Click");
			try
			{
				this.DetermineTempADCandForceADCAverages(out double[] averagedTemperatureADCs, out double[] normalisedAveragedForceADCs, out double[] averagedForceADCs);
				// At least two averaged points are needed, meaning lifts at two temperatures;
				// fewer throw before any coefficients are computed.
				if (averagedTemperatureADCs == null || normalisedAveragedForceADCs == null || averagedTemperatureADCs.Length <= 1 || normalisedAveragedForceADCs.Length <= 1)
				{
					throw new CalibrationException("For temperature calibration the maximum weight needs to be lifted at two different temperatures! Calculation not possible", ApplicationErrors.TemperatureCalibrationShouldBeDoneAtDifferentTemperatures);
				}
				// Equal force or equal temperature averages at the first two points would leave
				// the coefficients undefined, so each throws its own error.
				if (normalisedAveragedForceADCs[1] == normalisedAveragedForceADCs[0])
				{
					throw new CalibrationException($"Please check the sensor assembly's sensor. Both force values are {normalisedAveragedForceADCs[0]} [AD Counts]", ApplicationErrors.ADCountsForForceSensorNotTrusted);
				}
				if (averagedTemperatureADCs[1] == averagedTemperatureADCs[0])
				{
					throw new CalibrationException($"Please check the sensor assembly's temperature sensor. Both values are {averagedTemperatureADCs[0]} [AD Counts]", ApplicationErrors.ADCountsForTemperatureOnForceSensorNotTrusted);
				}
				ICalculateCoefficientsTemperatureCalibrationForceSensor calc = new CalculateCoefficientsTemperatureCalibrationForceSensor();
				calc.GetCoefficients(averagedTemperatureADCs, normalisedAveragedForceADCs, out double coefposition, out double coefmultiplier);

				// double check this is a better temperature calibration
				CalibrationHelpers.VerifyTemperatureCalibration(averagedTemperatureADCs, averagedForceADCs, coefposition, coefmultiplier);

				Trace.WriteLine($"Calculated temperature calibration coeffcients: Coefficient 1 : {coefmultiplier}, Coefficient 0 = {coefposition}");
				if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
						"Temperature calibration coefficients have been calculated. Should the coefficients be stored in the sensor?",
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, false))
				{
					var sensorassembly = this.Tester.CurrentlyActiveSensorAssembly;
					if (sensorassembly != null)
					{
						var sensor = sensorassembly.Sensor;
						if (sensor != null)
						{

							// Only temperature data is passed, so the force calibration's previous
							// bytes are not refilled here.
							this.UpdatePreviousCalibration(null, sensor.TemperatureCalibrationData?.GetByteArrayFromCalibrationData());

							// The existing TemperatureCalibrationData object is updated in place;
							// any other type or null gets a new object.
							var temp_caldata = sensor.TemperatureCalibrationData as TemperatureCalibrationData;
							if (temp_caldata == null)
							{
								temp_caldata = new TemperatureCalibrationData();
							}
							temp_caldata.Factor0 = coefposition;
							temp_caldata.Factor1 = coefmultiplier;
							sensor.TemperatureCalibrationData = temp_caldata;

							// The repository and the snapshot are updated only after storing in
							// the sensor succeeds.
							if (!this.WaitOnSensorStorageHasError(sensorassembly as ISelfStorable))
							{
								this.sensor_setting = this.repository.SetCalibrationMeasurementsFromSensorSetting(this.sensor_setting, sensorassembly, this.calibration_measurements);
								this.repository.SavePendingChanges();
								this.calmeasxmlstring = this.StoreCalibrationMeasurementsToXMLString(this.calibration_measurements);

								// reload all sensors, they might have changes made by calculate coefficients button
								this.LoadCalibrationData();
								this.LoadSensorControl();
								this.LoadCurrentAssembliesData();
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private async void ButtonAddWeight_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonAddWeight_Click");
			try
			{
				var method = this.calibration_measurements.calibrationmethod;
				var calMethod = method as IMethodCalibration;
				if (calMethod != null)
				{
					// A selected grid row prepares the method with that row's weight-set, setpoint
					// and compensation, which repeats an existing weight.
					var item = this.dbCalibrationMeasurements.SelectedItem as CalibrationMeasurement;
					if (item != null)
					{
						calMethod.Prepare(item.weightset, item.setpoint, item.compensation);
					}

					// The calculated column is hidden during a run because its values use the
					// calibration that is about to be replaced.
					this.column_calculated.Visible = false;

					this.temperaturemode = false;
					this.cancellationTokenSource = new CancellationTokenSource();
					await Task.Run(async () =>
					{
						// Runs on a pool thread. After this ConfigureAwait(false), the token
						// source is cleared off the UI thread.
						await this.PerformCalibrationAsync(calMethod, this.cancellationTokenSource.Token).ConfigureAwait(false);
					}).ConfigureAwait(false);
					this.cancellationTokenSource = null;
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private async void ButtonAddTemp_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonAddTemp_Click");
			try
			{
				if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
						"Make sure that the maximum weight or force for the current sensor is used. Do you want to continue?",
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
				{
					var sensorassembly = this.Tester.CurrentlyActiveSensorAssembly;
					this.nrtemperatureruns = 0;
					var list = this.dbTemperatureMeasurements.Items;
					if (list != null)
					{
						var groups = list.Groups;
						if (groups != null)
						{
							// The temperature grid is grouped by weightset, so its group count is
							// the number of runs already recorded.
							this.nrtemperatureruns = groups.Count;
						}
					}
					var method = this.calibration_measurements.calibrationmethod as IMethodCalibration;
					if (method != null && sensorassembly != null)
					{
						this.column_calculated.Visible = false;

						// Temperature mode fixes the setpoint at full range and routes results to
						// the temperature list.
						this.temperaturemode = true;
						this.cancellationTokenSource = new CancellationTokenSource();
						await this.PerformCalibrationAsync(method, this.cancellationTokenSource.Token).ConfigureAwait(false);
						this.cancellationTokenSource = null;
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ButtonClrWeight_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonClrWeight_Click");
			try
			{
				if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
						WELRORA.CondorSigma.Resources.All_calibration_measurements_will_be_cleared_Are_you_sure,
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
				{
					return;
				}

				// Clears the list in place, so the grid's view updates. The whole results
				// directory is emptied, including graph files of temperature runs.
				this.calibration_measurements.calibrationmeasurements.Clear();
				// The graph files are deleted along with the measurements, so no stale XML is
				// left.
				this.ClearCalibrationResultsDirectory();

				this.SaveCalibrationData();
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ButtonClrTemp_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonClrTemp_Click");
			try
			{
				if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
						"All temperature measurements will be cleared. Are you sure?",
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
				{
					return;
				}

				// Only the temperature list is cleared here; calibration measurements stay, but
				// the results directory is emptied all the same.
				this.calibration_measurements.temperaturemeasurements.Clear();
				this.ClearCalibrationResultsDirectory();

				this.SaveCalibrationData();
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void menuitemDeleteWeight_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemDeleteWeight_Click");
			try
			{
				var item = this.dbCalibrationMeasurements.SelectedItem as CalibrationMeasurement;
				if (item != null)
				{
					var weight = item.setpoint;
					if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
							string.Format(CultureInfo.CurrentCulture,
										WELRORA.CondorSigma.Resources.F1_all_measurements_for_this_weight_will_be_deleted_are_you_sure,
										this.FromForcetoString(weight)),
							MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
					{
						return;
					}

					// the list can not be altered when looping through it, then it gives an error. So first find the items to remove and save those
					var deletelist = new List<CalibrationMeasurement>();
					foreach (var measurement in this.calibration_measurements.calibrationmeasurements)
					{
						// Matches on exact double equality of the setpoint, so only rows recorded
						// with the same value are deleted with their graph files.
						if (measurement.setpoint == weight)
						{
							this.ClearCalibrationMeasurementGraph(measurement.setpoint, measurement.liftnr);
							deletelist.Add(measurement);
						}
					}
					// remove the found items.
					foreach (var deletemeasurement in deletelist)
					{
						this.calibration_measurements.calibrationmeasurements.Remove(deletemeasurement);
					}
					// and save the changed list
					this.SaveCalibrationData();
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void menuitemDeleteRun_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemDeleteRun_Click");
			try
			{
				var item = this.dbTemperatureMeasurements.SelectedItem as TemperatureMeasurement;
				if (item != null)
				{
					var weightset = item.weightset;
					if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
							string.Format(CultureInfo.CurrentCulture,
										WELRORA.CondorSigma.Resources.F1_all_measurements_for_the_selected_run_will_be_deleted_Are_you_sure,
										item.weightset),
							WELRORA.CondorSigma.Resources.Remove_measurements_for_selected_weight,
							MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
					{
						return;
					}

					// the list can not be altered when looping through it, then it gives an error. So first find the items to remove and save those
					var deletelist = new List<TemperatureMeasurement>();
					foreach (var measurement in this.calibration_measurements.temperaturemeasurements)
					{
						// A run is identified by its weightset label such as "Run 2". Temperature
						// rows have no graph file deletion here.
						if (measurement.weightset == weightset)
						{
							deletelist.Add(measurement);
						}
					}
					// remove the found items.
					foreach (var deletemeasurement in deletelist)
					{
						this.calibration_measurements.temperaturemeasurements.Remove(deletemeasurement);
					}
					// and save the changed list
					this.SaveCalibrationData();
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void menuitemMeasDelete_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemMeasDelete_Click");
			try
			{
				if (this.dbCalibrationMeasurements.SelectedItem is CalibrationMeasurement item)
				{
					if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
							string.Format(CultureInfo.CurrentCulture,
										WELRORA.CondorSigma.Resources.F2_Currently_selected_calibration_measurement_with_weight_and_lift_number_will_be_deleted, this.FromForcetoString(item.setpoint), item.liftnr),
							MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
					{
						return;
					}

					// The graph file is deleted before the row is removed, while its setpoint and
					// lift number are still at hand.
					this.ClearCalibrationMeasurementGraph(item.setpoint, item.liftnr);
					this.calibration_measurements.calibrationmeasurements.Remove(item);
					this.SaveCalibrationData();
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void menuitemTempDelete_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemTempDelete_Click");
			try
			{
				if (this.dbTemperatureMeasurements.SelectedItem is TemperatureMeasurement item)
				{
					if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
							string.Format(CultureInfo.CurrentCulture,
										WELRORA.CondorSigma.Resources.F2_Currently_selected_calibration_measurement_with_run_and_lift_number_will_be_deleted, item.weightset, item.liftnr),
							WELRORA.CondorSigma.Resources.Title_delete_calibration_measurement,
							MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
					{
						return;
					}

					// Removes only the selected row; as with runs, no graph file is deleted for
					// temperature rows.
					this.calibration_measurements.temperaturemeasurements.Remove(item);
					this.SaveCalibrationData();
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void SelectCalibrationMeasurementonRightClick(System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				var p = e.GetPosition(this.dbCalibrationMeasurements);
				// Hit-tests the click point and walks up the visual tree to the row. A click
				// outside any row clears the selection so no stale row is acted on.
				var result = this.dbCalibrationMeasurements.InputHitTest(p);
				if (result != null)
				{
					var row = WpfUtils.GetVisualParent<Xceed.Wpf.DataGrid.Row>(result);
					if (row != null)
					{
						this.dbCalibrationMeasurements.SelectedItem = row.DataContext;
					}
					else
					{
						this.dbCalibrationMeasurements.SelectedItem = null;
					}
				}
				else
				{
					this.dbCalibrationMeasurements.SelectedItem = null;
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void SelectTemperatureMeasurementonRightClick(System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				var p = e.GetPosition(this.dbTemperatureMeasurements);
				var result = this.dbTemperatureMeasurements.InputHitTest(p);
				if (result != null)
				{
					var row = WpfUtils.GetVisualParent<Xceed.Wpf.DataGrid.Row>(result);
					if (row != null)
					{
						this.dbTemperatureMeasurements.SelectedItem = row.DataContext;
					}
					else
					{
						this.dbTemperatureMeasurements.SelectedItem = null;
					}
				}
				else
				{
					this.dbTemperatureMeasurements.SelectedItem = null;
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void dbCalibrationMeasurements_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Utils45.OperatorLogSend(this, "dbCalibrationMeasurements_PreviewMouseRightButtonDown");
			try
			{
				// use a right click to select the measurement
				this.SelectCalibrationMeasurementonRightClick(e);
				// hide all context menu items
				UserControlCalibration.CollapseAllContextMenuItems(this.contextmenuCalibration);
				// select only the context menu items that can be used
				if (this.dbCalibrationMeasurements.SelectedItems.Count == 1)
				{
					var calmeasitem = this.dbCalibrationMeasurements.SelectedItem as CalibrationMeasurement;
					if (calmeasitem != null)
					{
						// convert the data back to normal
						var _ = new CalculateFromForcetoMassToUserPreference().Convert(calmeasitem.setpoint, typeof(double), null, this.machineParameters.CurrentUser.Culture);

						UserControlCalibration.UncollapseAllContextMenuItems(this.contextmenuCalibration);
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void dbTemperatureMeasurements_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Utils45.OperatorLogSend(this, "dbTemperatureMeasurements_PreviewMouseRightButtonDown");
			try
			{
				// use a right click to select the measurement
				this.SelectTemperatureMeasurementonRightClick(e);
				// hide all context menu items
				UserControlCalibration.CollapseAllContextMenuItems(this.contextmenuTemperature);
				// select only the context menu items that can be used
				if (this.dbTemperatureMeasurements.SelectedItems.Count == 1)
				{
					var calmeasitem = this.dbTemperatureMeasurements.SelectedItem as CalibrationMeasurement;
					if (calmeasitem != null)
					{
						// convert the data back to normal
						var _ = new CalculateFromForcetoMassToUserPreference().Convert(calmeasitem.setpoint, typeof(double), null, this.machineParameters.CurrentUser.Culture);

						UserControlCalibration.UncollapseAllContextMenuItems(this.contextmenuTemperature);
					}
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void CheckMultipleSegementedCalibration_Checked(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "CheckMultipleSegementedCalibration_Checked");
			try
			{
				// Copies the checkbox state into the measurement set, where ButtonCalculate_Click
				// reads it.
				if (!this.calibration_measurements.multisegment)
				{
					this.calibration_measurements.multisegment = true;
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void CheckMultipleSegementedCalibration_UnChecked(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "CheckMultipleSegementedCalibration_UnChecked");
			try
			{
				// Unchecking switches the next calculation to the polynomial path.
				if (this.calibration_measurements.multisegment)
				{
					this.calibration_measurements.multisegment = false;
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void ButtonAdvancedInfo_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "ButtonAdvancedInfo_Click");
			try
			{
				if (this.calibration_measurements != null)
				{
					// The window gets the live measurement set, not a copy.
					var window = new WindowCalibrationAdvancedInfo(Window.GetWindow(this), this.calibration_measurements);
					window.ShowDialog();
				}
			}
			catch (Exception err)
			{
				Utils.HandleException(err);
			}
		}

		private void CheckShowPreviousCalibration_Checked(object sender, RoutedEventArgs e)
		{
			// The IsLoaded check keeps the programmatic IsChecked in ShowWELRORAOptions from
			// being logged as an operator action.
			if (this.CheckShowPreviousCalibration.IsLoaded)
			{
				Utils45.OperatorLogSend(this, "CheckShowPreviousCalibration_Checked");
				try
				{
					this.showprevious = true;
				}
				catch (Exception err)
				{
					Utils.HandleException(err);
				}
			}
		}

		private void CheckShowPreviousCalibration_Unchecked(object sender, RoutedEventArgs e)
		{
			if (this.CheckShowPreviousCalibration.IsLoaded)
			{
				Utils45.OperatorLogSend(this, "CheckShowPreviousCalibration_Unchecked");
				try
				{
					// The new value takes effect the next time a report is launched.
					this.showprevious = false;
				}
				catch (Exception err)
				{
					Utils.HandleException(err);
				}
			}
		}
		#endregion UserControlButtons
	}
}
