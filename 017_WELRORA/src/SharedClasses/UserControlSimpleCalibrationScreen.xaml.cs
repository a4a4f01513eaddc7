/*
 * A calibration screen that shows the sensor's current calibration values and the controller's
 * manual ADC control. It switches the controller into calibration mode when the control loads and
 * back out when it unloads. Both switches run as long-running background tasks, so the UI thread
 * is not blocked. The buttons null the sensor, undo nulling, or send the calibration data to the
 * controller; every failure goes to Utils.HandleException.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// Interaction logic for UserControlSimpleCalibrationScreen.xaml
	/// </summary>
	partial class UserControlSimpleCalibrationScreen : UserControlNotifyPropertyChanged
	{
		ISensorController sensorController;
		ISensor sensor;

		#region property SollWert

		double _sollWert;
		public double SollWert
		{
			get { return _sollWert; }
			set { if( _sollWert != value )
				{
					_sollWert = value;
					OnPropertyChanged( "SollWert" );
				}
			}
		}
		#endregion

		#region property IstWert

		double _istWert;
		public double IstWert
		{
			get { return _istWert; }
			set {
				if( _istWert != value ) {
					_istWert = value;
					OnPropertyChanged( "IstWert" );
				}
			}
		}
		#endregion

		public UserControlSimpleCalibrationScreen()
		{
			InitializeComponent();
		}

		public UserControlSimpleCalibrationScreen( ISensorController sensorController, BaseSensor baseSensor ) : this()
		{
			// The control is its own DataContext, so the markup binds to SollWert and IstWert.
			DataContext = this;
			this.sensorController = sensorController;
			sensor = baseSensor;

			ICalibrationData sensorCalibrationData = baseSensor.CalibrationData;
			if( sensorCalibrationData != null )
				placeHolderCurrentCalibrationValues.Content = sensorCalibrationData.GetUIElementCalibrationDataEditProperties();

			if( sensorController != null )
				placeHolderADC.Content = sensorController.GetUiElementManualControlADC();

			// An exception thrown inside the task resurfaces at the await and is caught here;
			// ConfigureAwait(false) is harmless because nothing after the await touches the UI.
			Loaded += async ( s, e ) => {
				try
				{
					await Task.Factory.StartNew( () => {
						Utils45.LogStartBackgroundTask( this );
						sensorController.EnableCalibrationMode( true, true );
					}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default ).ConfigureAwait( false );
				}
				catch( Exception exception )
				{
					Utils.HandleException( exception );
				}
			};

			// Here the try sits inside the task, so a failure while disabling calibration mode is
			// handled on the background thread.
			Unloaded += async ( s, e ) => {
				await Task.Factory.StartNew( () => {
					Utils45.LogStartBackgroundTask( this, "UserControlSimpleCalibrationScreen.Unloaded", "Disable calibration mode" );
					try
					{
						sensorController.EnableCalibrationMode( false, true );
					}
					catch( Exception exception )
					{
						Utils.HandleException( exception );
					}
				}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default ).ConfigureAwait( false );
			};
		}

		private void btnApplyNulling_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnApplyNulling_Click" );
			try
			{
				sensorController.NullSensor();
			}
			catch( Exception exception )
			{
				Utils.HandleException( exception );
			}
		}

		private void btnApplyCalibration_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnApplyCalibration_Click" );
			try
			{
				// Sends the same calibration data object whose editor is shown in
				// placeholderCurrentCalibrationValues.
				if( sensor != null )
					sensorController.SetCalibrationParameters( sensor.CalibrationData );
			}
			catch( Exception exception )
			{
				Utils.HandleException( exception );
			}
		}

		private void btnUndoNulling_Click( object sender, RoutedEventArgs e )
		{
			Utils45.OperatorLogSend( this, "btnUndoNulling_Click" );
			try
			{
				// Tool protection is disabled before the nulling is undone; if disabling throws,
				// UndoNullSensor is not called.
				sensorController.DisableToolProtection();
				sensorController.UndoNullSensor();
			}
			catch( Exception exception )
			{
				Utils.HandleException( exception );
			}
		}
	}
}
