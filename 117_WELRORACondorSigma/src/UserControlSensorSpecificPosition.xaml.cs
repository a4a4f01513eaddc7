/*
 * Shows one titled sensor-specific position and lets the operator capture or revisit it. The
 * position object is the DataContext. Refresh copies the machine's current x, y and z into its
 * vector. Move To drives the machine to that vector on a long-running background task through
 * IWrapAroundJoystick.PerformAction. Both handlers log the click first and pass exceptions to
 * HandleException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlSensorSpecificPosition.xaml
	/// </summary>
	public partial class UserControlSensorSpecificPosition : UserControl
	{
		private readonly ISimpleMoveApi simpleMoveApi;

		public SensorSpecificPosition SensorSpecificPosition  { get; set; }
		public string LanguageSpecificTitle { get; private set; }
		
		public UserControlSensorSpecificPosition()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only this constructor sets the move API; the parameterless one leaves it null.
		/// </summary>
		public UserControlSensorSpecificPosition(ISimpleMoveApi simpleMoveApi, SensorSpecificPosition sensorSpecificPosition, string languageSpecificTitle) : this()
		{
			this.simpleMoveApi = simpleMoveApi;
			SensorSpecificPosition = sensorSpecificPosition;
			LanguageSpecificTitle = languageSpecificTitle;
			DataContext = sensorSpecificPosition;
		}

		/// <summary>
		/// Runs on the UI thread and changes the existing vector in place, so bindings to it see
		/// the new values; other components are left as they were.
		/// </summary>
		private void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
			WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, nameof(btnRefresh_Click));
			try
			{
				Position position = ((ISimplePositionApi)this.simpleMoveApi).GetPosition(false, true);
				BasePELVILIAVector positionEntry = SensorSpecificPosition.Vector;
				positionEntry.x = position.x;
				positionEntry.y = position.y;
				positionEntry.z = position.z;
			}
			catch (Exception exception)
			{
				WELRORA.UtilsManaged.Utils.HandleException(exception, false);
				return;
			}
		}

		private async void btnMoveTo_Click(object sender, RoutedEventArgs e)
		{
			WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, nameof(btnMoveTo_Click));
			try
			{
				// LongRunning asks for a dedicated thread. If the API is not an
				// IWrapAroundJoystick, the as-cast yields null and the call throws inside the
				// task, and the await rethrows it here.
				await Task.Factory.StartNew(() =>
				{
					WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask(this, "GotoPosition", nameof(btnMoveTo_Click));
					(simpleMoveApi as IWrapAroundJoystick).PerformAction(() =>
					{
						this.simpleMoveApi.MoveToSensorSpecificPosition(this.SensorSpecificPosition.Vector, "initial/unload/clean");
					}, CancellationToken.None);
				}, CancellationToken.None, TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				WELRORA.UtilsManaged.Utils.HandleException(exception, false);
				return;
			}
		}
	}
}
