/*
 * Binds a WPF view to an AdjustMotor and runs its button actions on a background task, keeping the
 * UI thread free during controller writes. Failures are passed to Utils.HandleException and do not
 * escape the async void handlers.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public partial class UserControlAdjustMotor
	{
		private readonly SigmaTekBase sigmaTek;
		private readonly AdjustMotor adjustMotor;

		public UserControlAdjustMotor()
		{
			InitializeComponent();
		}

		public UserControlAdjustMotor(in SigmaTekBase sigmaTek, in AdjustMotor adjustMotor) : this()
		{
			this.sigmaTek = sigmaTek;
			this.adjustMotor = adjustMotor;
			DataContext = adjustMotor;
		}

		private async void btnGotoManualPosition_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnGotoManualPosition_Click));
			try
			{
				// With ConfigureAwait(false), the catch may run off the UI thread, so nothing
				// after the await should touch UI elements.
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask();
					// The position is written before the command. If that first write throws,
					// GotoManualPosition is never sent.
					sigmaTek.Write(adjustMotor.ManualPosition, (uint)adjustMotor.ManualPosition.Value);
					sigmaTek.Write(adjustMotor.Command, (uint)tAdjustMotorCommand.GotoManualPosition);
				}).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private async void btnStartHoming_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnStartHoming_Click));
			try
			{
				await Task.Run(() =>
					{
						Utils45.LogStartBackgroundTask();
						adjustMotor.StartHoming();
					}
				).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
	}
}
