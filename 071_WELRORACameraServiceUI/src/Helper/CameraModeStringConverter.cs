using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.NuGet.CameraService.Common.Models;

namespace WELRORA.CameraService.UI.Helper
{
    /// <summary>
    /// Converts the camera mode from an enumerated type into a string and back.
    /// </summary>
    internal class CameraModeStringConverter : IValueConverter
    {
        /// <inheritdoc cref="IValueConverter"/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CameraMode cameraMode)
            {
                return cameraMode.ToString();
            }

            // Null for anything that is not a CameraMode, including null.
            return null;
        }

        /// <inheritdoc cref="IValueConverter"/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TryParse is case-sensitive here and also accepts numeric strings, even ones that
            // match no defined mode.
            if (Enum.TryParse(value?.ToString(), out CameraMode cameraMode))
            {
                return cameraMode;
            }

            return null;
        }
    }
}
