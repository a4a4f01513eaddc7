/*
 * Shows a zero-based integer as one-based text in a binding and turns edited text back into the
 * zero-based value: 0 displays as "1" and typing "5" stores 4. Any other input leaves the binding
 * untouched through Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AutomationModel.Converters
{
  public class AddOneToDisplayedIntegerValueConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is int intValue)
      {
        return string.Format("{0}", intValue + 1);
      }
      return Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is string stringValue && int.TryParse(stringValue, out int parseResult))
      {
        return parseResult - 1;
      }
      return Binding.DoNothing;
    }
  }
}
