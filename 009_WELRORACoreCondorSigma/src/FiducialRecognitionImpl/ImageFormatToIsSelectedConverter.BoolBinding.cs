/*
 * Maps an image format to a bool selection state. Convert reports whether the bound format equals
 * the format given as the converter parameter. ConvertBack returns that parameter when the
 * selection becomes true.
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
            if (value is ImageFormatType imageFormatValue)
            {
                if (parameter is ImageFormatType imageFormatParameter)
                {
                    return imageFormatValue == imageFormatParameter;
                }
            }

            // A value or parameter that is not an ImageFormatType gives false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isSelected)
            {
                if (parameter is ImageFormatType imageFormatParameter)
                {
                    // Clearing a selection returns Binding.DoNothing, so the source is written
                    // only when a format becomes selected.
                    return isSelected
                        ? imageFormatParameter
                        : Binding.DoNothing; //http://stackoverflow.com/questions/8444002/the-nice-way-to-break-binding-with-converterbindingexpression-returning-unset/8444829#8444829
                }
            }

            return Binding.DoNothing;
        }
    }
}
