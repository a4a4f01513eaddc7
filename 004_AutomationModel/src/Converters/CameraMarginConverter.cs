/*
 * Places an element so that its center sits on a point. Four doubles, X, Y, width and height in
 * that order, become a Thickness whose left and top are the element's top-left corner. Missing,
 * wrongly sized or non-double input gives a zero Thickness, and converting back returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AutomationModel.Converters
{
    public class CameraMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return new Thickness();
            if (values.Length != 4)
                return new Thickness();
            if (values[0] is double &&
                values[1] is double &&
                values[2] is double &&
                values[3] is double)
            {
                double pointX = (double)values[0];
                double pointY = (double)values[1];
                double width = (double)values[2];
                double height = (double)values[3];
                // Example: point (100, 50) with size 20 by 10 gives left 90 and top 45.
                return new Thickness(pointX - 0.5 * width, pointY - 0.5 * height, 0, 0);
            }
            return new Thickness();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
