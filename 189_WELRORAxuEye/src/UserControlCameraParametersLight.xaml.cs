/*
 * A WPF panel bound to one uEyeCamera that passes the operator's changes on to the camera. Each
 * handler logs the action, calls the camera, and hands any exception to the shared handler so it
 * does not escape the UI event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.xuEye
{
	/// <summary>
	/// The short camera settings: exposure, the two lights and the resolution.
	/// </summary>
	public partial class UserControlCameraParametersLight : UserControl
	{
		private readonly uEyeCamera uEyeCamera;

		public UserControlCameraParametersLight(uEyeCamera uEyeCamera)
		{
			InitializeComponent();
			this.uEyeCamera = uEyeCamera;
			DataContext = uEyeCamera;
		}

		/// <summary>
		/// Runs when the drag ends, so the camera's current ExposureTimeInMs is applied once per
		/// drag.
		/// </summary>
		private void SliderExposure_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				uEyeCamera.SetExposure(uEyeCamera.ExposureTimeInMs);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void cbDomeLight_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Sends the opposite of the camera's own state, not the checkbox's value.
				uEyeCamera.SwitchDomeLightOn(!uEyeCamera.DomeLightOn);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void cbCoaxialLight_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				uEyeCamera.SwitchCoaxialLightOn(!uEyeCamera.CoaxialLightOn);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void cbResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var index = ((ComboBox)sender).SelectedIndex;
			// Returns without logging on a cleared selection (index -1) or on the index the camera
			// already uses, so selecting the current resolution again does not reapply it.
			if (index < 0 || index == uEyeCamera.ImageChoiceIndex)
			{
				return;
			}
			Utils45.OperatorLogSend(this);
			try
			{
				uEyeCamera.ApplyImageChoice(index);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
	}
}
