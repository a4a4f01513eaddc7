/*
 * Two WPF value converters turn an ENStructuringElements value into a Visibility. Editor parts
 * then show only for the matching structuring element: the first converter for Rectangle, the
 * second for Circle.
 */
using System;
using System.Globalization;

using System.Windows;
using System.Windows.Data;

namespace WELRORA.Halcon.VersionIndependent
{
    public class StructuringElementRectangleToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type check is exact: null or a value of any other type returns
            // Binding.DoNothing, which leaves the target property unchanged.
            if (value == null || value.GetType() != typeof(ENStructuringElements))
                return Binding.DoNothing;

            ENStructuringElements se = (ENStructuringElements)value;

            // Only Rectangle gives Visible. Every other element, Circle included, gives Collapsed,
            // so the part also takes no layout space.
            if (se == ENStructuringElements.Rectangle)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a Visibility returns Binding.DoNothing, so the bound source is
            // left as it was.
            if (value == null || value.GetType() != typeof(Visibility))
                return Binding.DoNothing;

            Visibility v = (Visibility)value;

            if (v == Visibility.Visible)
                return ENListeningModes.Rectangle;

            return ENListeningModes.Elips;
        }
    }

    public class StructuringElementCircleToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(ENStructuringElements))
                return Binding.DoNothing;

            ENStructuringElements se = (ENStructuringElements)value;

            // Mirrors the rectangle converter: Circle gives Visible and every other element gives
            // Collapsed.
            if (se == ENStructuringElements.Circle)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(Visibility))
                return Binding.DoNothing;

            Visibility v = (Visibility)value;

            if (v == Visibility.Visible)
                return ENListeningModes.Elips;

            return ENListeningModes.Rectangle;
        }
    }

}
