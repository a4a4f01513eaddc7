/*
 * A WPF control for editing a sensor's settings. It binds to the sensor as DataContext and fills
 * its placeholders with editor elements that the sensor's calibration data, temperature
 * calibration data and measurement filter provide. Each browse button logs the click to the
 * operator log and runs SafeSelectFilter, which opens a file dialog in the machine's filter
 * directory. The handler then writes the chosen bare file name back into the matching sensor
 * property. The handlers and SafeSelectFilter use sensor and machineParameters, which only the
 * three-argument constructor sets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// Edit the properties of a sensor.
	/// </summary>
	partial class UserControlEditSensorProperties : UserControlNotifyPropertyChanged
	{
		/// <summary>
		/// The sensor being edited; the click handlers write filter names and the manufacturing
		/// date straight into it.
		/// </summary>
		readonly BaseSensor sensor;
		/// <summary>
		/// Supplies FiltersDir, used as the dialog's start folder and as the base for preselecting
		/// the current file.
		/// </summary>
		readonly IMachineParametersSensorsWithFilters machineParameters;

		#region property ShowDynamicCalibrationrelatedFields
		bool _showDynamicCalibrationrelatedFields;
		public bool ShowDynamicCalibrationrelatedFields
		{
			get { return _showDynamicCalibrationrelatedFields; }
			set { if (_showDynamicCalibrationrelatedFields != value)
				{
					_showDynamicCalibrationrelatedFields = value;
					OnPropertyChanged("ShowDynamicCalibrationrelatedFields");
				}
			}
		}
		#endregion

		#region property UserRightsEvaluator
		/// <summary>
		/// Registered with a null default, so the evaluator can come from a XAML binding as well as
		/// from the constructor.
		/// </summary>
		public static readonly DependencyProperty UserRightsEvaluatorProperty = DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlEditSensorProperties), new FrameworkPropertyMetadata(null));
		public IUserRightsEvaluator UserRightsEvaluator
		{
			get { return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
			set { SetValue(UserRightsEvaluatorProperty, value); }
		}
		#endregion

		public UserControlEditSensorProperties()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() runs InitializeComponent first, so the named placeholders exist
		/// before content is assigned to them.
		/// </summary>
		public UserControlEditSensorProperties( BaseSensor sensor, IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParameters ) : this()
		{
			this.sensor = sensor;
			DataContext = sensor;
			UserRightsEvaluator = userRightsEvaluator;
			this.machineParameters = machineParameters;

			var sensorCalibrationData = sensor.CalibrationData;
			// When the sensor has no calibration data, its placeholder stays empty; the
			// temperature data below is handled the same way.
			if( sensorCalibrationData != null )
				placeHolderCalibrationData.Content = sensorCalibrationData.GetUIElementCalibrationDataEditProperties();

			var sensorTemperatureCalibrationData = sensor.TemperatureCalibrationData;
			if( sensorTemperatureCalibrationData != null )
				placeHolderTemperatureCalibrationData.Content = sensorTemperatureCalibrationData.GetUIElementCalibrationDataEditProperties();

			// The sensor's own filter control is shown only when no filter file name is set; with
			// a name set, the group box keeps its markup content.
			if( String.IsNullOrEmpty( sensor.NameFilterMeasurement ) )
			{
				IDspFilter filter = sensor.FilterMeasurement;
				if( filter != null )
					gbFilterMeasurement.Content = filter.GetUserControlFilter();
			}
		}

		/// <summary>
		/// Returns only the file name of the selected file, without its folder, so picking "lp.fcf"
		/// in any folder gives "lp.fcf". If the dialog is cancelled or an exception is passed to
		/// Utils.HandleException, currentName comes back unchanged, so the caller's assignment
		/// leaves the property as it was.
		/// </summary>
		string SafeSelectFilter( string currentName )
		{
			try
			{
				var fileDialog = new OpenFileDialog()
				{
					Filter = "file with filter coefficients (*.fcf)|*.fcf|C header file (*.h)|*.h|All files (*.*)|*.*",
					FilterIndex = 1,
					InitialDirectory = machineParameters.FiltersDir
				};

				// A null name skips preselection; otherwise the dialog opens on the file under
				// FiltersDir.
				if( currentName != null )
					fileDialog.FileName = Path.Combine( machineParameters.FiltersDir, currentName );

				// ShowDialog returns a nullable bool; both false and null count as cancel.
				bool? fileSelected = fileDialog.ShowDialog();
				if( fileSelected == true )
					return Path.GetFileName( fileDialog.FileName );
			}
			catch( Exception exception )
			{
				Utils.HandleException( exception );
			}
			return currentName;
		}

		private void btnBrowseNameFilterNullTracking_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnBrowseNameFilterNullTracking_Click" );
			sensor.NameFilterNullTracking = SafeSelectFilter( sensor.NameFilterNullTracking );
		}

		private void btnBrowseNameFilterScreenUpdate_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnBrowseNameFilterScreenUpdate_Click" );
			sensor.NameFilterScreenUpdate = SafeSelectFilter( sensor.NameFilterScreenUpdate );
		}

		private void btnBrowseNameFilterToolProtectAndTouchdownDetection_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnBrowseNameFilterToolProtectAndTouchdownDetection_Click" );
			sensor.NameFilterToolProtectAndTouchdownDetection = SafeSelectFilter( sensor.NameFilterToolProtectAndTouchdownDetection );
		}

		private void btnBrowseNameFilterMeasurement_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnBrowseNameFilterMeasurement_Click" );
			sensor.NameFilterMeasurement = SafeSelectFilter( sensor.NameFilterMeasurement );
		}

		private void btnBrowseNameFilterCalibration_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnBrowseNameFilterCalibration_Click" );
			sensor.NameFilterCalibration = SafeSelectFilter( sensor.NameFilterCalibration );
		}

		private void btnManufacturingDateNow_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnManufacturingDateNow_Click" );
			// Stores the current local time, not UTC.
			sensor.ManufacturingDate = DateTime.Now;
		}
	}

}
