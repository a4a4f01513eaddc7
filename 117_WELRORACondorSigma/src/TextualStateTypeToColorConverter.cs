/*
 * Maps a TextualStateType to a brush for WPF bindings. Message gives null, so no brush is set, and
 * Error gives light salmon. Any other state, or a value of any other type, gives red. A null value
 * returns Binding.DoNothing, which leaves the target unchanged, and ConvertBack never updates the
 * source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.CondorSigma.ViewModels;

namespace WELRORA.CondorSigma
{
    [ValueConversion(typeof(double), typeof(Brush))]
    public class TextualStateTypeToColorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return Binding.DoNothing;
            }
            // This is an exact type match, so a value of any other type falls through to red.
            if (value.GetType() == typeof(TextualStateType))
            {
                switch ((TextualStateType)value)
                {
                    case TextualStateType.Message:
                        return null;

                    case TextualStateType.Error:
                        return Brushes.LightSalmon;
                    default:
                        return Brushes.Red;
                }
            }
            return Brushes.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }

}
