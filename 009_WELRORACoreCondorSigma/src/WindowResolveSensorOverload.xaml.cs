/*
 * Window that keeps the motherboard, which is also its data context, in sensor-overload mode for
 * as long as it is shown. On Loaded, a background task enters that mode, sets the joystick speeds
 * to Off while saving the old speeds, and enables the joysticks if they were off. On Unloaded, it
 * waits for that task, leaves the mode, calls EnableJoysticks(false, false) if it had enabled
 * them, and restores the saved speeds. The three fields carry this state from the load handler to
 * the unload handler.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SigmaInterfaces;
using Utils45 = WELRORA.UtilsManaged45.Utils45;
using Utils = WELRORA.UtilsManaged.Utils;
using System.Collections.Generic;

namespace WELRORA.CoreCondorSigma
{
	public partial class WindowResolveSensorOverload : Window
    {
		private IList<double> previousJoystickSpeeds;
		/// <summary>
		/// Records whether the joysticks were already enabled, so that unloading only undoes an
		/// enable this window performed itself.
		/// </summary>
		private bool joysticksEnabledBeforeDisplayingWindow;
		private Task loadTask;

		private WindowResolveSensorOverload()
		{
			this.InitializeComponent();
		}

		public WindowResolveSensorOverload(Window owner, Motherboard motherboard)
			: this()
		{
			this.Owner = owner;

			this.DataContext = motherboard;

			Loaded += async (s, e) =>
			{
				Trace.WriteLine("WindowResolveSensorOverload.Loaded");
				try
				{
					this.loadTask = Task.Run(() =>
					{
						Utils45.LogStartBackgroundTask();

						motherboard.EnterSensorOverloadMode();
						this.previousJoystickSpeeds = motherboard.AssignProperJoystickSpeeds(OperatorJoystickSpeedRequestLevel.Off);
						this.joysticksEnabledBeforeDisplayingWindow = motherboard.JoysticksEnabled;
						if (!this.joysticksEnabledBeforeDisplayingWindow)
						{
							motherboard.EnableJoystickUnconditionally();
						}
					});
					await this.loadTask.ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			};

			Unloaded += async (s, e) =>
			{
				Trace.WriteLine("WindowResolveSensorOverload.Unloaded");
				try
				{
					if (this.loadTask != null)
					{
						// Task.WhenAny on the single load task waits for it to finish but does not
						// rethrow its exception, so the restore steps still run after a failed
						// load.
						await Task.WhenAny(this.loadTask).ConfigureAwait(false);
					}

					await Task.Run(() =>
					{
						Utils45.LogStartBackgroundTask();

						motherboard.LeaveSensorOverloadMode();

						if (!this.joysticksEnabledBeforeDisplayingWindow)
						{
							motherboard.EnableJoysticks(false, false);
						}

						motherboard.AssignProperJoystickSpeeds(this.previousJoystickSpeeds);
					}).ConfigureAwait(false);

					// The report-progress display is cleared only after the motherboard has been
					// restored.
					Utils.ClearReportProgress();
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			};
		}
	}
}
