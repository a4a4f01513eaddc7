/*
 * Production-test panel for the motherboard. It adds one button per test command found on the
 * Motherboard type, one group box per linear axis, and handlers for lights, temperatures and an
 * EEPROM test. Each command button carries a MethodInfo in its Tag. A shared click handler invokes
 * that method on the motherboard and traces the returned string. Every handler sends exceptions to
 * Utils.HandleException.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlProductionAid.xaml
	/// </summary>
	public partial class UserControlProductionAid : UserControl
	{
		private Motherboard motherboard;

		public UserControlProductionAid()
		{
			InitializeComponent();
		}

		public UserControlProductionAid(Motherboard motherboard)
			: this()
		{
			this.motherboard = motherboard;
			this.DataContext = motherboard;
			// Only commands of the General group are added, because the helper is called with its
			// default group.
			foreach (var item in GetButtonsForAllTestOkCommands(typeof(Motherboard)))
			{
				placeHolderDspCommands.Children.Add(item);
			}

			var linearAxes = motherboard.LinearAxes;
			// A null list adds no axes. Each axis gets its own control, wrapped in a group box
			// titled with its AxisId.
			if (linearAxes != null)
			{
				foreach (BaseAxisLinear linearAxis in linearAxes)
				{
					var ctrl = new UserControlManualControlLinearAxesProduction(motherboard, linearAxis);
					ctrl.DataContext = linearAxis;
					var groupBox = new GroupBox()
					{
						Header = linearAxis.AxisId,
						Content = ctrl
					};
					placeHolderAxes.Children.Add(groupBox);
				}
			}
		}

		private Collection<Button> GetButtonsForAllTestOkCommands(Type type, TestOkGroups group = TestOkGroups.General)
		{
			var buttons = TestOkCallableFunctionAttribute.GetButtonsForAllTestOkCommands(type, group);
			foreach (var item in buttons)
			{
				// All buttons share one click handler, which tells the commands apart only by the
				// MethodInfo in the sender's Tag.
				item.Click += btnTestOKSendCommandToSigmaTester_Click;
			}

			return buttons;
		}

		private void btnTestOKSendCommandToSigmaTester_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Invoked with no arguments, so each tagged method must be parameterless and
				// return a string or null. An exception thrown inside it arrives wrapped in a
				// TargetInvocationException.
				string result = (string)((MethodInfo)(sender as Button).Tag).Invoke(motherboard, null);
				Trace.WriteLine("< " + result);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void SliderLightIntensityChannel0_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			try
			{
				// Fires when the binding writes the slider value to its source. Unlike
				// UserControlLights, the factor here is fixed at 1.0.
				motherboard.ApplyMasterLight(WELRORA.TesterInterface.LightChannel.LightChannel_0, 1.0D);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void SliderLightIntensityChannel1_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			try
			{
				motherboard.ApplyMasterLight(WELRORA.TesterInterface.LightChannel.LightChannel_1, 1.0D);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void SliderLightIntensityChannel2_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			try
			{
				motherboard.ApplyMasterLight(WELRORA.TesterInterface.LightChannel.LightChannel_2, 1.0D);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void btnUpdateTemperatures_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Runs synchronously on the UI thread, unlike the EEPROM test below.
				motherboard.GetTemperatures();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private async void btnTestEeprom_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				await Task.Factory.StartNew(() =>
				{
					Utils45.LogStartBackgroundTask($"Test eeprom", nameof(btnTestEeprom_Click));
					motherboard.TestEeprom();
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
