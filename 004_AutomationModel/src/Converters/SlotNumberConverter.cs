using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AutomationModel.Converters
{
    /// <summary>
    /// Row of a slot in the magazine view and number of lead frames in the magazine to the slot
    /// number: slots count from the far end, so slot = magazine count - row (with 20 lead frames,
    /// row 19 is slot 1).
    /// </summary>
    public class SlotNumberConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || !(values[0] is int row) || !(values[1] is int numberOfLeadframesInMagazine))
            {
                return DependencyProperty.UnsetValue;
            }

            return numberOfLeadframesInMagazine - row;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
