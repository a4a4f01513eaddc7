/*
 * Converts selection flags into a brush for WPF bindings: black when selected, otherwise the
 * SolidColorBrush passed as the converter parameter. The single-value converter takes one bool.
 * The multi-value converter takes two bools and treats the item as selected when either is true.
 * In every other case the converters return Binding.DoNothing, which leaves the target property at
 * its current value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AutomationModel.Helpers
{
    public class SelectedColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool isSelected = (bool)value;

                if (parameter is SolidColorBrush defaultcolour)
                {
                    if (isSelected)
                    {
                        return Brushes.Black;
                    }
                    else
                    {
                        return defaultcolour;
                    }
                }
            }

            return Binding.DoNothing;
        }

        /// <summary>
        /// Returning Binding.DoNothing leaves the source value untouched if a binding tries to
        /// write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    public class MultiSelectedColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// The first value is read as stage selection and the second as recipe selection. A binding
        /// with any other number of values, or with a value still DependencyProperty.UnsetValue,
        /// falls through to Binding.DoNothing.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                if (values[0] is bool && values[1] is bool)
                {
                    bool isSelectedStage = (bool)values[0];
                    bool isSelectedRecipe = (bool)values[1];

                    if (parameter is SolidColorBrush defaultcolour)
                    {
                        if (isSelectedStage || isSelectedRecipe)
                        {
                            return Brushes.Black;
                        }
                        else
                        {
                            return defaultcolour;
                        }
                    }
                }
            }

            return Binding.DoNothing;
        }

        /// <summary>
        /// Converting back is not supported and throws, so a binding that uses this converter
        /// cannot write values back to its sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
