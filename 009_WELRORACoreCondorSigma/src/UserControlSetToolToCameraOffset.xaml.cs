/*
 * Panel for one machine-specific stage position with a camera. It shows the position's
 * description, moves the stage there, and opens a camera-control window for setting the
 * tool-to-camera offset. The rights evaluator is kept in a notifying property and handed to that
 * window. The move button works as in UserControlSetStagePosition: a long-running task calls
 * PerformAction without cancellation.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CoreCondorSigma.FiducialRecognitionImpl;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlSetToolToCameraOffset.xaml
	/// </summary>
	public partial class UserControlSetToolToCameraOffset : UserControl, INotifyPropertyChanged
	{
		private CoreCondorSigma _coreCondorSigma;
		private MachineSpecificStagePositionWithCamera _machineSpecificStagePositionWithCamera;
		private IUserRightsEvaluator _userRightsEvaluator;

		public UserControlSetToolToCameraOffset()
		{
			this.InitializeComponent();
		}

		public UserControlSetToolToCameraOffset(CoreCondorSigma coreCondorSigma, MachineSpecificStagePositionWithCamera machineSpecificStagePositionWithCamera, IUserRightsEvaluator userRightsEvaluator) : this()
		{
			this._coreCondorSigma = coreCondorSigma;
			this._machineSpecificStagePositionWithCamera = machineSpecificStagePositionWithCamera;
			this.UserRightsEvaluator = userRightsEvaluator;
			this.DataContext = machineSpecificStagePositionWithCamera;
			// The text comes from the Description attribute on the enum member named by
			// StagePosition.ToString(). If there is no matching member or attribute, the text is
			// null.
			this.TextBlock_StagePosition.Text = typeof(StagePosition).GetMember(_machineSpecificStagePositionWithCamera.StagePosition.ToString()).FirstOrDefault()?.GetCustomAttribute<DescriptionAttribute>()?.Description;
		}

		public IUserRightsEvaluator UserRightsEvaluator
		{
			get { return _userRightsEvaluator; }
			private set
			{
				if (_userRightsEvaluator != value)
				{
					_userRightsEvaluator = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// CallerMemberName supplies the caller's name, so the UserRightsEvaluator setter raises a
		/// change for "UserRightsEvaluator".
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void BtnSetToolToCameraOffset_Click(object sender, RoutedEventArgs e)
		{
			// The click is logged even when no camera is set; the handler then does nothing
			// further.
			Utils45.OperatorLogSend(this);
			var camera = _machineSpecificStagePositionWithCamera?.Camera;
			if (camera == null)
			{
				return;
			}
			try
			{
				// A true result from the lookup by serial number ends the click without creating a
				// window.
				if (WindowCameraControl.RestorePossiblyOpenWindow(camera.GetSerialNumber()))
				{
					return;
				}
				// Setting Owner keeps the new window above the host window. Show opens it
				// modeless, so the panel stays usable.
				var windowCameraControl = new WindowCameraControl(camera, _coreCondorSigma, _machineSpecificStagePositionWithCamera, null, _userRightsEvaluator)
				{
					Owner = Window.GetWindow(this)
				};
				windowCameraControl.Show();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private async void BtnGoToStagePosition_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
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
