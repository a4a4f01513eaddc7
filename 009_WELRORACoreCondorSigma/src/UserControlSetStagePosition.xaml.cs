/*
 * Panel for one machine-specific stage position. It shows the position's description as a tooltip
 * and moves the stage there on request. The move runs on a dedicated long-running task through
 * PerformAction without cancellation. Exceptions thrown by that task come back through the await
 * into Utils.HandleException.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlSetStagePosition.xaml
	/// </summary>
	public partial class UserControlSetStagePosition : UserControl
	{
		private CoreCondorSigma _coreCondorSigma;
		private MachineSpecificStagePositionWithCamera _machineSpecificStagePositionWithCamera;

		public UserControlSetStagePosition()
		{
			this.InitializeComponent();
		}

		public UserControlSetStagePosition(CoreCondorSigma coreCondorSigma, MachineSpecificStagePositionWithCamera machineSpecificStagePositionWithCamera) : this()
		{
			this._coreCondorSigma = coreCondorSigma;
			this._machineSpecificStagePositionWithCamera = machineSpecificStagePositionWithCamera;
			this.DataContext = machineSpecificStagePositionWithCamera;
			// Looks up the enum member named by the value's ToString and takes its Description
			// attribute. If the value has no such member or attribute, the tooltip stays null; an
			// undefined number, for example, has a ToString of plain digits.
			this.BtnGoToStagePosition.ToolTip = typeof(StagePosition).GetMember(_machineSpecificStagePositionWithCamera.StagePosition.ToString()).FirstOrDefault()?.GetCustomAttribute<DescriptionAttribute>()?.Description;
		}

		private async void BtnGoToStagePosition_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Captured before the task starts, so the worker moves to the position as it was
				// at click time.
				var stagePosition = _machineSpecificStagePositionWithCamera.StagePosition;
				await Task.Factory.StartNew(
					() =>
					{
						Utils45.LogStartBackgroundTask(this, string.Format("Move to stage position = {0}", stagePosition), nameof(BtnGoToStagePosition_Click));
						_coreCondorSigma.PerformAction(() => _coreCondorSigma.ToStagePosition(stagePosition), CancellationToken.None);
					}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default)
						.ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}
	}
}
