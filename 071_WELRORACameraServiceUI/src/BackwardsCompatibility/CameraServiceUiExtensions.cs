// The camera options panel that image processing (078) shows for the live camera. It offers the exposure time
// and the resolution, the settings ICameraServiceUi exposes; lights are not reachable through that interface.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;

namespace WELRORA.CameraService.UI.BackwardsCompatibility
{
    public static class CameraServiceUiExtensions
    {
        /// <summary>A panel to set the camera's exposure time (µs) and resolution (width x height pixels).</summary>
        public static UIElement GetUiElementExposureLightsResolution(this ICameraServiceUi camera)
        {
            var panel = new StackPanel { Margin = new Thickness(8) };

            camera.GetParameterValue(GenICamParameterId.ExposureTime, out double exposure);
            var exposureBox = new TextBox { Text = exposure.ToString(CultureInfo.InvariantCulture) };
            var applyExposure = new Button { Content = "Set exposure" };
            applyExposure.Click += (s, e) =>
            {
                if (double.TryParse(exposureBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    camera.SetParameterValue(GenICamParameterId.ExposureTime, value);
            };

            camera.GetParameterValue(GenICamParameterId.Width, out long width);
            camera.GetParameterValue(GenICamParameterId.Height, out long height);
            var widthBox = new TextBox { Text = width.ToString(CultureInfo.InvariantCulture) };
            var heightBox = new TextBox { Text = height.ToString(CultureInfo.InvariantCulture) };
            var applyResolution = new Button { Content = "Set resolution" };
            applyResolution.Click += (s, e) =>
            {
                if (int.TryParse(widthBox.Text, out int w) && int.TryParse(heightBox.Text, out int h))
                    camera.SetResolution(w, h);
            };

            panel.Children.Add(new Label { Content = "Exposure time [µs]" });
            panel.Children.Add(exposureBox);
            panel.Children.Add(applyExposure);
            panel.Children.Add(new Label { Content = "Width [pixels]" });
            panel.Children.Add(widthBox);
            panel.Children.Add(new Label { Content = "Height [pixels]" });
            panel.Children.Add(heightBox);
            panel.Children.Add(applyResolution);
            return panel;
        }
    }
}
