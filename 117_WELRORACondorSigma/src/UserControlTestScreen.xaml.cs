/*
 * A WPF user control that lists a tester's measurements and lets the user take them, either in
 * automation mode or in an interactive test or GRR mode, chosen by which public constructor is
 * used. The parameterless constructor loads the XAML and takes the machine parameters and
 * repository from the application. Each public constructor then requires a connected tester, sets
 * the mode flags, picks a sensor combobox template, satisfies MEF imports and hooks Loaded and
 * Unloaded handlers that load and clear the views. In automation mode, AutomationMeasurementSave
 * stores a measurement through the repository and then, on the UI thread, syncs the selected
 * method and form, refreshes the work sample and its form values, adds and exports the row, and
 * may run grading. Bindable properties raise PropertyChanged only when the value really changes;
 * Filter and MethodLookupString go through OnFilterPropertyChanged instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.XPath;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;
using WELRORA.BaseClasses;
using WELRORA.BridgeInterfaces;
using WELRORA.CommunicationsManaged;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SPCDatabase;
using WELRORA.SigmaInterfaces;
using WELRORA.ResultCodesCore;
using WELRORA.UtilsManaged;
using System.Diagnostics.CodeAnalysis;
using WELRORA.Statistics;
using WELRORA.CondorSigma;
using System.Windows.Forms.Integration;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Data.Entity.ModelConfiguration.Conventions;
using WELRORA.PluginModules;
using WELRORA.MeasurementResultStats;
using ImageInfo = System.Collections.Generic.KeyValuePair<string, System.Windows.Media.Imaging.BitmapSource>;
using WELRORA.DatabaseFunctionality.TesterRepository;


namespace WELRORA.CondorSigma
{
	public partial class UserControlTestScreen : UserControl, IUserControlWithAuthorisations, IUserControlWithPictureIcon, INotifyPropertyChanged, IAutomationContainerControl, IMeasurementCalculationProvider, IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Set by the constructors: true in automation and test mode, false in GRR mode.
		/// </summary>
		private bool enableTakePictureAfterMeasurement;
		/// <summary>
		/// True only in the non-GRR test screen constructor; false in automation and GRR mode.
		/// </summary>
		private bool enableStopMultipleMeasurementsAfterExternalTrigger;
		private bool methodselectingsensor;
		private bool formselectingmethodsensor;
		/// <summary>
		/// Reset to zero each time the automation-mode control is loaded.
		/// </summary>
		private int nrOfNoCameraAssignedExceptions;

		//joy stick buttons in test screen
		private ITester _tester;

		/// <summary>
		/// Null until a limit is recorded.
		/// </summary>
		private int? maxprintNrSamplesReached = null;
		/// <summary>
		/// Set to true only by the automation constructor.
		/// </summary>
		private bool joystickButtonsDisabledForTestScreen = false;

		/// <summary>
		/// True while the Loaded handler loads data; it is cleared before the selected measurement
		/// and the views are shown.
		/// </summary>
		private bool loadingmeasurements = false;
		private bool _grrmode = false;
		/// <summary>
		/// True only when the automation constructor built this control; AutomationMeasurementSave
		/// returns at once when it is false.
		/// </summary>
		private bool _automationmode = false;
		private AsyncBindingList<MEAS_Measurements> measurements = new AsyncBindingList<MEAS_Measurements>();
		private Xceed.Wpf.DataGrid.DataGridCollectionViewSource _dvs_measurements = new Xceed.Wpf.DataGrid.DataGridCollectionViewSource();
		private MeasurementResultStatistics measresultstats = new MeasurementResultStatistics();
		private TestResultType resulttype = TestResultType.Unspecified;
		private SelectedMeasurement selectedmeas;

		private List<MEAS_Measurements> distinctmeasurements;
		private List<MEAS_Measurements> measurementquery;
		/// <summary>
		/// Static, so every instance of this control shares the same result code collection.
		/// </summary>
		public static ObservableCollection<RCOD_Resultcodes> resultcodes;
		/// <summary>
		/// AutomationMeasurementSave adds entries from the sample's field value dictionary only for
		/// keys not yet present, so existing entries are never overwritten there.
		/// </summary>
		private Dictionary<int, Dictionary<int, string>> itemdictionary;
		private SPCParametersForStatistics spcstatisticparameters;
		private bool currentMeasurementAccepted = false;

		private List<FORM_Forms> _all_forms;
		private List<METH_Methods> _availablemethods;
		private SAMP_Samples CurrentSample;
		private List<Xceed.Wpf.DataGrid.ColumnBase> formfield_columns;
		private int nrofprelifts;
		private Dictionary<MeasurementResultIndex, MRES_MeasurementResults> _mresdict;
		private MachineParameters machineParameters;
		private ITesterRepository repository;
		private Window parentWindow;
		private int loadcounter = 0;
		/// <summary>
		/// Formats a zero-padded three-digit index; for example, index 7 gives "meas_result_007".
		/// </summary>
		private const string constMeasResultColumnName = "meas_result_{0:D3}";
		private BindingList<ISPCDataExport> availableExports;

		private int _formnr;
		private string _filter = string.Empty;
		private int? _maxNrRecord;
		private int? _maxNrSamples;
		private bool _allsamples;
		private SAMP_Samples _WorkSample;
		/// <summary>
		/// Defaults to 1; the GRR constructor sets 20 and the other constructors set 1.
		/// </summary>
		private int _nrOfRepeats = 1;
		private int _testNr;
		private string _methodLookupString;
		private SAMP_Samples tempsamp;
		private UHIS_UserHistory tempuhis;
		private USER_Users tempuser;

		/// <summary>
		/// Reloads the control's data by calling UnloadandReloadData(true) when the picture set
		/// goes from empty to non-empty or back.
		/// </summary>
		public void AllPicturesRemovedOrFirstPictureAdded()
		{
			UnloadandReloadData(true);
		}

		/// <summary>
		/// Like the other bindable properties, the setter raises PropertyChanged only when the new
		/// value differs, so bindings are not refreshed for nothing.
		/// </summary>
		private bool _isAtCleanPosition;
		public bool IsAtCleanPosition
		{
			get
			{
				return _isAtCleanPosition;
			}
			set
			{
				if (_isAtCleanPosition != value)
				{
					_isAtCleanPosition = value;
					OnPropertyChanged("IsAtCleanPosition");
				}
			}
		}
		/// <summary>
		/// The setter is private, so only this class can change the value and raise the
		/// notification.
		/// </summary>
		private bool _sensorAssemblyHasUnloadPosition;
		public bool SensorAssemblyHasUnloadPosition
		{
			get
			{
				return _sensorAssemblyHasUnloadPosition;
			}
			private set
			{
				if (_sensorAssemblyHasUnloadPosition != value)
				{
					_sensorAssemblyHasUnloadPosition = value;
					OnPropertyChanged("SensorAssemblyHasUnloadPosition");
				}
			}
		}
		private bool _sensorAssemblyHasInitialPosition;
		public bool SensorAssemblyHasInitialPosition
		{
			get
			{
				return _sensorAssemblyHasInitialPosition;
			}
			private set
			{
				if (_sensorAssemblyHasInitialPosition != value)
				{
					_sensorAssemblyHasInitialPosition = value;
					OnPropertyChanged("SensorAssemblyHasInitialPosition");
				}
			}
		}
		private bool _sensorAssemblyHasCleanPosition;
		public bool SensorAssemblyHasCleanPosition
		{
			get
			{
				return _sensorAssemblyHasCleanPosition;
			}
			private set
			{
				if (_sensorAssemblyHasCleanPosition != value)
				{
					_sensorAssemblyHasCleanPosition = value;
					OnPropertyChanged("SensorAssemblyHasCleanPosition");
				}
			}
		}
		/// <summary>
		/// Filled by SatisfyImportsOnce in MEFSatisyImports; AllowDefault lets composition succeed
		/// without a matching export, which leaves this null, so readers must check for null.
		/// </summary>
		private IDynamicCalibrationEvaluator _dynamicCalibrationEvaluator;
		[Import(AllowDefault = true)]
		public IDynamicCalibrationEvaluator DynamicCalibrationEvaluator
		{
			get
			{
				return _dynamicCalibrationEvaluator;
			}
			private set
			{
				if (this._dynamicCalibrationEvaluator != value)
				{
					this._dynamicCalibrationEvaluator = value;
					OnPropertyChanged("DynamicCalibrationEvaluator");
				}
			}
		}
		/// <summary>
		/// Also an optional MEF import: it stays null when no export exists or when the GRR
		/// constructor skips MEF.
		/// </summary>
		private ILookupMethodNameService _lookupMethodNameService;
		[Import(AllowDefault = true)]
		public ILookupMethodNameService LookupMethodNameService
		{
			get
			{
				return _lookupMethodNameService;
			}
			private set
			{
				if(this._lookupMethodNameService != value)
				{
					this._lookupMethodNameService = value;
					OnPropertyChanged("LookupMethodNameService");
				}
			}
		}

		private IUserRightsEvaluator _userRightsEvaluator;
		public IUserRightsEvaluator UserRightsEvaluator
		{
			get
			{
				return _userRightsEvaluator;
			}
			set
			{
				if (this._userRightsEvaluator != value)
				{
					this._userRightsEvaluator = value;
					OnPropertyChanged("UserRightsEvaluator");
				}
			}
		}


		public int FormNr
		{
			get
			{
				return _formnr;
			}
			set
			{
				if (_formnr != value)
				{
					_formnr = value;
					OnPropertyChanged("FormNr");
				}
			}
		}

		/// <summary>
		/// A change raises OnFilterPropertyChanged with true instead of the plain PropertyChanged
		/// path, so it goes through the filter handling.
		/// </summary>
		public string Filter
		{
			get
			{
				return _filter;
			}
			set
			{
				if (_filter != value)
				{
					_filter = value;
					OnFilterPropertyChanged("Filter", true);
				}
			}
		}

		public int? MaxNrRecords
		{
			get
			{
				return _maxNrRecord;
			}
			set
			{
				if (_maxNrRecord != value)
				{
					_maxNrRecord = value;
					OnPropertyChanged("MaxNrRecords");
				}
			}
		}
		public int? MaxNrSamples
		{
			get
			{
				return _maxNrSamples;
			}
			set
			{
				if (_maxNrSamples != value)
				{
					_maxNrSamples = value;
					OnPropertyChanged("MaxNrSamples");
				}
			}
		}

		public bool AllSamples
		{
			get
			{
				return _allsamples;
			}
			set
			{
				if (_allsamples != value)
				{
					_allsamples = value;
					OnPropertyChanged("AllSamples");
				}
			}
		}

		/// <summary>
		/// Unlike the other properties, this raises no change notification, so bindings to it do
		/// not refresh on their own.
		/// </summary>
		public SAMP_Samples WorkSample
		{
			get
			{
				return _WorkSample;
			}
			set
			{
				_WorkSample = value;
			}
		}
		public int NrOfRepeats
		{
			get
			{
				return _nrOfRepeats;
			}
			set
			{
				if (_nrOfRepeats != value)
				{
					_nrOfRepeats = value;
					OnPropertyChanged("NrOfRepeats");
				}
			}
		}

		public int TestNr
		{
			get
			{
				return _testNr;
			}
			set
			{
				if (_testNr != value)
				{
					_testNr = value;
					OnPropertyChanged("TestNr");
				}
			}
		}

		public string MethodLookupString
		{
			get
			{
				return _methodLookupString;
			}
			set
			{
				// The static String.Equals compares nulls without throwing, so setting null over
				// null counts as no change.
				if(!String.Equals(_methodLookupString, value))
				{
					_methodLookupString = value;
					OnFilterPropertyChanged("MethodLookupString", true);
				}
			}
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		public UserControlTestScreen()
		{
			InitializeComponent();
			parentWindow = Window.GetWindow(this);
			// The repository comes from the application-wide machine parameters, so every instance
			// works on the same repository.
			machineParameters = App.MachineParameters;
			repository = machineParameters.repository;
			this.placeHolderFilter.DataContext = this;
			// Reacts when grouping on the samples grid is added or removed.
			this.dbSamples.Items.GroupDescriptions.CollectionChanged += GroupDescriptions_CollectionChanged;
			// The SPC warning grid binds straight to the statistics object, which this control
			// keeps for its whole life.
			this.gridSPCWarnings.DataContext = measresultstats;
		}


		/// <summary>
		/// Constructor for normal use.
		/// </summary>
		/// <param name="tester">Instantiated Tester object (pointer)</param>
		public UserControlTestScreen(ITester tester, CompositionContainer compositionContainer, List<ICameraApi> cameras, IAutomationModelServices modelservices, IUserRightsEvaluator userRightsEvaluator)
			: this()
		{
			// Fails before any state is stored, so no half-built control holds a disconnected
			// tester.
			if (tester == null || !tester.IsConnected)
			{
				throw new NoTesterConnectedException();
			}

			this._tester = tester;
			_automationmode = true;

			this.stackSensorList.DataContext = tester;
			this.UserRightsEvaluator = userRightsEvaluator;

			enableTakePictureAfterMeasurement = true;
			enableStopMultipleMeasurementsAfterExternalTrigger = false;

			// joy stick buttons in test screen
			this.joystickButtonsDisabledForTestScreen = true;

			this.stInitUnload.Visibility = Visibility.Collapsed;
			this.gridSelectedSensorAssembly.Visibility = Visibility.Collapsed;
			// The sensor combobox still shows the tester's sensors, but the user cannot click it
			// in automation mode.
			this.comboSensorList.IsHitTestVisible = false;

			#region _automationmode
			// Load combobox template
			var template_testscreen = this.FindResource("ComboSensorSelectionAutomation") as DataTemplate;
			if (template_testscreen != null)
			{
				this.comboSensorList.ItemTemplate = template_testscreen;
			}

			NrOfRepeats = 1;
			this.checkAllSamples.DataContext = this;
			this.stackRepeat.Visibility = Visibility.Collapsed;

			// A failed MEF composition is reported and the control goes on with its imports left
			// null.
			try
			{
				// Handle MEF
				MEFSatisyImports(compositionContainer);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}

			// The Loaded handler runs each time the control is put back into the visual tree, so
			// all of this loading runs again on every reload.
			this.Loaded += (s, e) =>
			{
				try
				{
					this.nrOfNoCameraAssignedExceptions = 0;
					checkAllSamples.Content = CondorSigma.Resources.All_samples;
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}

				var authorisation = MainWindow.SoftwareAuthorisations as UserInterfaceAuthorisations;
				if (authorisation != null)
				{
					SetUIElementsWithAuthorisations(authorisation.GetUserControlAuthorisations(this.Name));
				}

				// The current cursor is saved so the finally block can restore it after the wait
				// cursor, even when loading throws.
				Cursor cursor = this.Cursor;
				this.Cursor = Cursors.Wait;

				this.BeginInit();
				// The flag brackets the loading steps and is reset before the grid and the
				// statistics are shown, so those steps see the finished data.
				loadingmeasurements = true;
				try
				{
					// Setting Filter to null goes through OnFilterPropertyChanged only if the
					// filter was not already null.
					this.Filter = null;
					gridAutomationSettings.Visibility = System.Windows.Visibility.Visible;
					this.textAutomationForm.Text = CondorSigma.Resources.DatabaseNone;
					// The order matters: required data, exports, sensor control, methods and event
					// handlers load first, then form fields and the filter, and only then the
					// grid, statistics and graphs.
					LoadRequiredData();
					LoadAvailableExports();
					LoadAutomationSensorControl();
					LoadAutomationMethods(modelservices);
					LoadAutomationEventHandlers();

					LoadFormFields(true);
					PrepareFilter(false);
					loadingmeasurements = false;
					ShowSelectedMeasurementInDataGrid();
					ShowStatisticsViews();
					ReloadGraphViews();
					MeasurementBasedReloadGraphViews();
					this._tester.EnableGRRMode(_grrmode);
					// The control registers itself for camera pictures here and removes itself on
					// Unloaded.
					this._tester.CameraPicturesControl = this;
					Utils.ReportProgress("");
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
				finally
				{
					this.EndInit();
					this.Cursor = cursor;
				}
			};

			// The finally block removes the automation event handlers even when ClearViews or the
			// tester call throws.
			this.Unloaded += (s, e) =>
			{
				try
				{
					ClearViews();
					this._tester.CameraPicturesControl = null;
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
				finally
				{
					this.UnloadRunAutomationEventHandlers();
				}
			};
			#endregion
		}


		/// <summary>
		/// Alternative Constructor (only now for GRR mode Controls)
		/// </summary>
		/// <param name="tester">Instantiated Tester object (pointer)</param>
		/// <param name="grrmode">
		///	TRUE = show GRR mode controls
		///	FALSE = show test screen mode controls
		/// </param>
		public UserControlTestScreen(ITester tester, CompositionContainer compositionContainer, bool grrmode, List<ICameraApi> cameras, IUserRightsEvaluator userRightsEvaluator)
			: this()
		{
			// This is set before the tester check, so a control built this way never runs
			// automation saves.
			_automationmode = false;
			if (tester == null || !tester.IsConnected)
			{
				throw new NoTesterConnectedException();
			}

			if (grrmode)
			{

				this.enableTakePictureAfterMeasurement = false;
				this.enableStopMultipleMeasurementsAfterExternalTrigger = false;
				this.stInitUnload.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.enableTakePictureAfterMeasurement = true;
				this.enableStopMultipleMeasurementsAfterExternalTrigger = true;
				this.stInitUnload.Visibility = Visibility.Visible;
			}

			// Binds to the sensor assembly that is active when the control is built; a later
			// switch of assembly does not rebind it here.
			this.stInitUnload.DataContext = tester.CurrentlyActiveSensorAssembly;

			try
			{
				this._tester = tester;
				this.stackSensorList.DataContext = tester;
				this._grrmode = grrmode;
				this.UserRightsEvaluator = userRightsEvaluator;

				if (this._grrmode)
				{
					this.gridSelectedSensorAssembly.Visibility = Visibility.Collapsed;
					// Load combobox template
					var template_grrscreen = this.FindResource("ComboSensorSelectionGRRScreen") as DataTemplate;
					if (template_grrscreen != null)
					{
						this.comboSensorList.ItemTemplate = template_grrscreen;
					}
				}
				else
				{
					this.gridSelectedSensorAssembly.Visibility = Visibility.Visible;
					// Load combobox template
					var template_testscreen = this.FindResource("ComboSensorSelectionTestScreen") as DataTemplate;
					if (template_testscreen != null)
					{
						this.comboSensorList.ItemTemplate = template_testscreen;
					}
				}

				this.comboSensorList.PreviewKeyDown += comboSensorList_PreviewKeyDown;

				if (this._grrmode)
				{
					// GRR mode repeats each measurement 20 times by default; the test screen does
					// it once.
					NrOfRepeats = 20;
				}
				else
				{
					NrOfRepeats = 1;
				}

				try
				{
					if (tester != null)
					{
						placeHolderBasicTesterControl.Content = tester.GetUIElementBasicControls();
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}

				this.checkAllSamples.DataContext = this;
				ClearSelectedMeasurement();

				//CAMERA IMPORTS
				if (!grrmode)
				{
					try
					{
						// Handle MEF
						MEFSatisyImports(compositionContainer);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				}

				// Unlike the automation constructor, this one uses the named MyControl_Loaded and
				// MyControl_Unloaded handlers.
				this.Loaded += new RoutedEventHandler(MyControl_Loaded);
				this.Unloaded += new RoutedEventHandler(MyControl_Unloaded);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		/// <summary>
		/// Raises the Checked or Unchecked routed event without setting IsChecked, so the handlers
		/// run while the button's own state stays as it is.
		/// </summary>
		private void EmulateButtonPress(RadioButton btn, Boolean check)
		{
			//emulate button events and checked properties option steps
			if (check)
			{
				btn.RaiseEvent(new RoutedEventArgs(RadioButton.CheckedEvent));  //emulate button events and checked properties option steps
			}
			else
			{
				btn.RaiseEvent(new RoutedEventArgs(RadioButton.UncheckedEvent));  //emulate button events and checked properties option steps               
			}
		}

		/// <summary>
		/// Satisfies the MEF imports of this control.
		/// </summary>
		private void MEFSatisyImports(CompositionContainer compositionContainer)
		{
			// With a null container nothing is composed and the imports stay null.
			if (compositionContainer != null)
			{
				// The CompositionException is caught only in the non-verbose branch; with verbose
				// tracing it goes up to the constructor's catch block.
				if (UserControlTestScreen.tsMEF.TraceVerbose)
				{
					Stopwatch stopwatch = new Stopwatch();
					stopwatch.Start();
					compositionContainer.SatisfyImportsOnce(this);
					stopwatch.Stop();
					Trace.WriteLine(string.Format("Duration SatisfyImportsOnce : {0} [ms]", stopwatch.ElapsedMilliseconds));
				}
				else
				{
					try
					{
						compositionContainer.SatisfyImportsOnce(this);
					}
					catch (CompositionException c)
					{
						Utils.HandleExpectedException(c, true);
						Utils.ReportProgress(CondorSigma.Resources.No_camera_connected);
					}
				}
			}
		}

		/// <summary>
		/// Builds one line per optional import. The name is padded left-aligned to 30 characters,
		/// then comes whether the import is present and its type name; a missing import gives
		/// "False (null)".
		/// </summary>
		private string MEFREsults2String()
		{
			var formatLine = "  {0,-30}: {1,2} ({2})";
			var composedInstanceStatus = new[]
			{
				new {InstanceName = "DynamicCalibrationEvaluator", Instance = (object)DynamicCalibrationEvaluator},
				new {InstanceName = "LookupMethodNameService", Instance = (object)LookupMethodNameService},
			};

			var sb = new StringBuilder();
			foreach (var status in composedInstanceStatus)
			{
				sb.AppendLine(string.Format(formatLine, status.InstanceName, status.Instance != null, status.Instance != null ? status.Instance.GetType().ToString() : "null"));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Resolves sample, then method history, then method number; if any lookup fails, nothing
		/// happens at all, not even a view reload. The method found by the other overload is
		/// ignored here.
		/// </summary>
		private void SyncMethodAndFormForAutomation(int sampleNr)
		{
			var smp = this.repository.TryGetSampleFromNr(sampleNr);
			if(smp != null)
			{
				if(smp.SAMP_MethodHistoryNr.HasValue)
				{
					var mhs = this.repository.TryGetMethodHistoryFromHistorynr(smp.SAMP_MethodHistoryNr.Value);
					if(mhs != null)
					{
						METH_Methods method;
						SyncMethodAndFormForAutomation(mhs.MHIS_MethodNr, smp.SAMP_FormNr, sampleNr, out method);
					}
				}
			}
		}

		/// <summary>
		/// Looks up the method and its settings. If they match the current selection, form and
		/// sample scope, only the views are reloaded; otherwise the method, combobox and form are
		/// switched first. The reloads at the end always run, even when the method is not found.
		/// </summary>
		private void SyncMethodAndFormForAutomation(int methodNr, int? formNr, int sampleNr, out METH_Methods method)
		{
			method = repository.TryGetMethodByNumber(methodNr);
			if(method != null)
			{
				IMethod newmethod = this.repository.GetMethodSetting(method);
				if (newmethod != null)
				{
					this.LoadFormFields(true);
					// Skips the switch when the list exists, the method number and form number are
					// unchanged, and the sample is already in scope: all samples are shown, there
					// is no work sample, or the sample is the work sample.
					if ((this.measurements != null) && (machineParameters.CurrentlySelectedMethod != null) && (newmethod.Nr == machineParameters.CurrentlySelectedMethod.Nr) && (formNr == FormNr)
						&& ((AllSamples == true) || (WorkSample == null) || (sampleNr == WorkSample.SAMP_SampNr)))
					{
						//no need to update
					}
					else
					{
						machineParameters.CurrentlySelectedMethod = newmethod;
						this.comboAutomationMethods.SelectedItem = method;
						// The form number is reset to 0 first, so a null formNr ends as 0, which
						// shows the description of the repository's "none" form.
						this.FormNr = 0;
						if (formNr != null)
						{
							this.FormNr = (int)formNr;
						}
						if (this.FormNr != 0)
						{
							FORM_Forms tmpform = this.repository.TryGetFormNr(this.FormNr);
							if (tmpform != null)
							{
								this.textAutomationForm.Text = tmpform.FORM_Name;
							}
						}
						else
						{
							this.textAutomationForm.Text = this.repository.GetNoneForm().FORM_Description;
						}
					}
				}
			}

			this.LoadFormFields(false);
			PrepareFilter(true);
			this.MeasurementBasedReloadGraphViews();
			this.ReloadGraphViews();
		}

		/// <summary>
		/// Saves a measurement from automation, updates the screen for it and, when needed, runs
		/// grading; the form number may be replaced by the form resolved from formName and
		/// formItems.
		/// </summary>
		public void AutomationMeasurementSave(IMeasurement measurement, double corrFactor, int automationNr, int methodNr, int? formNr,
			bool export, string formName, IDictionary<string, string> formItems)
		{
			if (!_automationmode)
			{
				//rule should not come here: you only ask measurement in automation mode
				return;
			}

			// A form resolved from the name and items overrides the formNr argument; if none is
			// found, the given formNr is used.
			FORM_Forms form = CreateOrGetFormAndFormItems(formName, formItems);
			if (form != null)
			{
				formNr = form.FORM_FormNr;
			}
			if(measurement != null)
			{
				// The current user is stamped on the measurement before it is saved.
				measurement.User = machineParameters.CurrentUser;
				bool gradingrequired = false;
				// The save runs on the calling thread; everything that touches the UI runs in the
				// Invoke delegate below.
				var meas = this.repository.MeasurementSave(measurement, null, _grrmode, corrFactor,
				export, automationNr, 0);
				// gradingrequired is set inside this delegate and read after the call, so the
				// check below only sees it if the delegate has finished by then.
				WpfControlExtensions.Invoke(() =>
				{
					try
					{
						METH_Methods method;
						SyncMethodAndFormForAutomation(methodNr, formNr, measurement.SampleNr, out method);
						if(meas != null)
						{
							repository.MeasurementSaveDetails(measurement, machineParameters.ResultsDir, meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);

							if (method != null && method.METH_ResultcodeGroupNr.HasValue)
							{
								if (IsGradingRequired(true, meas, measurement, method, machineParameters.CurrentlySelectedMethod))
								{
									gradingrequired = true;
								}
							}

							// The work sample is reloaded only when there is none or the saved
							// measurement belongs to another sample.
							if ((WorkSample == null) || (WorkSample.SAMP_SampNr != meas.MEAS_SampleNr))
							{
								WorkSample = this.repository.TryGetSampleFromNr(meas.MEAS_SampleNr);
								if ((WorkSample != null) && (itemdictionary != null))
								{
									// In .NET 4.0 there is no AddOrUpdate yet present
									var smpitemDictionary = repository.GetSampleFieldValuesAsDictionary(meas.MEAS_SampleNr);
									// Adds only keys that are still missing, so values already in
									// the dictionary keep their old entries.
									foreach (var formkey in smpitemDictionary)
									{
										if (!itemdictionary.ContainsKey(formkey.Key))
										{
											itemdictionary.Add(formkey.Key, formkey.Value);
										}
									}
								}
							}
							AddAutomationMeasurement(meas, measurement);
							HandleMeasurementExport(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr);
						}
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				});

				if (gradingrequired)
				{
					// Grading runs inside WrapAroundEnabledJoyStick and on the UI thread, with its
					// own exception handling.
					_tester.WrapAroundEnabledJoyStick(() =>
					{
						WpfControlExtensions.Invoke(() =>
						{
							try
							{
								PerformGrading(null, meas, measurement, false);
							}
							catch (Exception ex)
							{
								Utils.HandleException(ex);
							}
						});
					});
				}

				// For AOI methods, the fixed result picture is copied into the picture directory
				// under a name built from the sample and sequence numbers, overwriting any old
				// file; File.Copy errors are not caught here.
				if (measurement.Method is IMethodAOI)
				{
					string sourcefile = @"C:\Users\Public\Documents\WELRORA\CondorSigma\Halcon\halconresult.png";
					string filename = BaseMeasurement.SuggestFileNameHalconMeasurementPicture(measurement.SampleNr, measurement.SequenceNr);
					string destinationfile = System.IO.Path.Combine(machineParameters.PictureDir, filename);
					File.Copy(sourcefile, destinationfile, true);
				}
			}
		}


		/// <summary>
		/// The work sample is closed through CloseSample on this control; any other sample goes
		/// straight to the repository, and an unknown number does nothing.
		/// </summary>
		public void CloseCurrentSample(int sampleNr)
		{
			if (WorkSample?.SAMP_SampNr == sampleNr)
			{
				CloseSample(WorkSample);
			}
			else
			{
				var sample = repository.TryGetSampleFromNr(sampleNr);
				if (sample != null)
					repository.CloseSample(sample);
			}
		}

		/// <summary>
		/// Opens the sample through the repository; if the number is not found, nothing happens.
		/// </summary>
		public void OpenCurrentSample(int sampleNr)
		{
			var sample = repository.TryGetSampleFromNr(sampleNr);
			if (sample != null)
				repository.OpenSample(sample);
		}
	}
}
