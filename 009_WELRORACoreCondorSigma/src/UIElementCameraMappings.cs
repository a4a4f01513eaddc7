/*
 * Shows every camera mapping of a CoreCondorSigma as its own group box in a horizontally wrapping
 * panel. Each box holds the mapping's property editor and a row with a Delete button and a Toggle
 * light button. Both buttons carry their mapping in Tag, which the click handlers read back.
 * Delete removes the mapping from the core, saves the camera settings and rebuilds the whole
 * panel. Toggle light flips every light tied to the camera found at that mapping's stage position.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.Lights.Common;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
	public class UIElementCameraMappings : UserControl
	{
		/// <summary>
		/// Kept so the click handlers, which receive only the button, can reach the camera service
		/// and the mapping list.
		/// </summary>
		private readonly CoreCondorSigma coreCondorSigma;

		/// <summary>
		/// Returns an empty panel when the core has no mapping list.
		/// </summary>
		private UIElement GetUIElementCameraMappings(CoreCondorSigma coreCondorSigma, Window parent)
		{
			WrapPanel wrapPanel = new WrapPanel() { Orientation = Orientation.Horizontal };
			var cameras = coreCondorSigma.GetCameraToStagePositionMappings();
			var idx = 1;
			if (cameras != null)
				foreach (var tmp in cameras)
				{
					try
					{
						StackPanel stackPanel = new StackPanel();
						// When a window is given, its default Button style is extended with a
						// margin of 3 and placed in this stack panel's resources. The buttons
						// below keep the window's look but gain spacing.
						if (parent != null)
						{
							Style originalStyle = parent.FindResource(typeof(Button)) as Style;
							Style modifiedStyle = new Style(typeof(Button), originalStyle);
							modifiedStyle.Setters.Add(new Setter(MarginProperty, new Thickness(3)));
							stackPanel.Resources.Add(typeof(Button), modifiedStyle);
						}
						stackPanel.Children.Add(tmp.UiElementEditProperies);
						StackPanel stackPanelRow2 = new StackPanel() { Orientation = Orientation.Horizontal };
						Button b = new Button()
						{
							Content = "Delete",
							Tag = tmp,
							HorizontalAlignment = HorizontalAlignment.Center
						};
						b.Click += new RoutedEventHandler(btnDeleteCamera_Click);
						stackPanelRow2.Children.Add(b);
						Button lightToggleBTn = new Button()
						{
							Content = "Toggle light",
							Tag = tmp,
							HorizontalAlignment = HorizontalAlignment.Center,
							ToolTip = "Toggle light to identify the camera"
						};
						lightToggleBTn.Click += new RoutedEventHandler(btnToggleLight_Click);
						stackPanelRow2.Children.Add(lightToggleBTn);
						stackPanel.Children.Add(stackPanelRow2);
						GroupBox grpPanel = new GroupBox() { Content = stackPanel };
						
						wrapPanel.Children.Add(grpPanel);
						// Numbers the group boxes from 1 in list order; a camera marked as not
						// connected below still takes its number.
						grpPanel.Header = String.Format("Camera {0}", idx++);
						if (!coreCondorSigma.CameraPresent(tmp.CameraSerialNumber))
						{
							grpPanel.Header = grpPanel.Header + " (Not connected)";
						}
					}
					catch (ApplicationException ex)
					{
						// Only ApplicationException is caught, and per mapping, so one failing
						// entry is reported while the rest are still shown.
						Utils.HandleException(ex, false);
					}
				}
			return wrapPanel;
		}

		public UIElementCameraMappings(CoreCondorSigma coreCondorSigma, Window parent)
		{
			this.coreCondorSigma = coreCondorSigma;
			Content = GetUIElementCameraMappings(coreCondorSigma, parent);
		}

		private void btnToggleLight_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);

			try
			{
				// Tag holds the whole mapping, not a serial number string.
				var cameraSerialNumber = ((Button)sender).Tag as CameraToStagePositionMapping;
				var selectCameraPosition = coreCondorSigma.CameraManagementService.GetCameraPosition(cameraSerialNumber.CameraSerialNumber);
				// Goes from the mapping's serial to its stage position, then to the camera now at
				// that position, and toggles each light for that camera's serial. If no camera is
				// at that position, the serial passed on is null.
				foreach (ILight light in coreCondorSigma.CameraManagementService.GetLightsForCamera(coreCondorSigma.CameraManagementService.GetCameraAt(selectCameraPosition)?.GetSerialNumber()))
				{
					// Each light is flipped on its own, so lights that started in different states
					// stay different.
					if (light.IsOn()) light.TurnOff(); else light.TurnOn();
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		private void btnDeleteCamera_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);

			try
			{
				Button btnDeleteCamera = (Button)sender;
				coreCondorSigma.DeleteCameraMapping((CameraToStagePositionMapping)btnDeleteCamera.Tag);
				// The settings are saved before the rebuild, so the deletion is persisted even if
				// rebuilding the panel fails afterwards.
				coreCondorSigma.CameraManagementService.SaveSettings();

				// Window.GetWindow supplies the parent again, so the rebuilt buttons get the same
				// styled margin.
				Content = GetUIElementCameraMappings(coreCondorSigma, Window.GetWindow(this));
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}
	}
}
