/*
 * Lets the operator copy the stage's current raw position into a bound Position, or drive the
 * stage to that Position. Both buttons log the action, run the motion call off the UI thread and
 * send exceptions to Utils.HandleException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlPositionWithUpdateAndGoto.xaml
	/// </summary>
	public partial class UserControlPositionWithUpdateAndGoto : UserControl
	{
		ISimpleMoveApi simpleMoveApi;

		public event RoutedEventHandler Click;

		public UserControlPositionWithUpdateAndGoto()
		{
			InitializeComponent();
		}

		public UserControlPositionWithUpdateAndGoto(ISimpleMoveApi simpleMoveApi)
			: this()
		{
			this.simpleMoveApi = simpleMoveApi;
		}

		private async void btnUpdate_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				Position position = null;
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "GetPosition", nameof(btnUpdate_Click));
					// Runs on a pool thread and stores its result in the outer local, which is
					// read after the await once control is back on the UI thread.
					position = simpleMoveApi.GetPositionRaw(false);
				});

				var setpoint = DataContext as Position;
				// Overwrites the fields of the existing bound object rather than replacing
				// DataContext, then raises Click for outside listeners.
				setpoint.x = position.x;
				setpoint.y = position.y;
				setpoint.z = position.z;
				setpoint.p = position.p;

				Click?.Invoke(sender, e);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private async void btnGoto_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Read on the UI thread before the task starts, because DataContext can't be read
				// from the worker.
				var position = DataContext as Position;
				await Task.Factory.StartNew(() =>
				{
					Utils45.LogStartBackgroundTask(this, nameof(simpleMoveApi.GotoPositionMaxSpeed), nameof(btnGoto_Click));
					simpleMoveApi.WrapAroundJoyStick(() => simpleMoveApi.GotoPositionMaxSpeed(position));
				}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default)
					.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
	}
}
