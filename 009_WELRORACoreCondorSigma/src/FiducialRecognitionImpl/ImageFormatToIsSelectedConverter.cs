/*
 * Binding converter that lets a bool-bound control stand for the ImageFormatType given as the
 * converter parameter, showing as selected when the bound value equals it.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.NuGet.CameraService.Common.Models;

namespace WELRORA.CoreCondorSigma.FiducialRecognitionImpl
{
    public class ImageFormatToIsSelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ImageFormatType imageFormatTypeValue &&
                parameter is ImageFormatType imageFormatTypeParameter)
            {
                return imageFormatTypeValue == imageFormatTypeParameter;
            }

            // Any value or parameter that is not an ImageFormatType, including null, shows as not
            // selected.
            return false;
        }

        /// <summary>
        /// Only a true value writes back, returning the parameter's format. False or other input
        /// returns Binding.DoNothing, so deselecting one option never overwrites the value another
        /// option set.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isSelected &&
                parameter is ImageFormatType imageFormatTypeParameter)
            {
                if (isSelected)
                {
                    return imageFormatTypeParameter;
                }

                return Binding.DoNothing;
            }

            return Binding.DoNothing;
        }
    }
}
