/*
 * Shows an int bound in WPF as text, replacing one chosen number with a label; the object array
 * parameter holds that number and its label, and ConvertBack maps edited text back to an int.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Check the number:
    /// if it is equal to the first element of the converter parameter array, return the string given as second element
    /// Sample with parameter { 0, "Auto" }:
    /// 5: returns "5"
    /// 0: returns "Auto"
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class IntNumberToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type check is exact, so a boxed long, short or string is rejected rather than
            // converted, and Binding.DoNothing leaves the target unchanged.
            if (value == null || value.GetType() != typeof(int))
                return Binding.DoNothing;

            if (parameter == null || parameter.GetType() != typeof(object[]))
                return Binding.DoNothing;

            var numberAndText = (object[])parameter;

            // At least two elements are required, an int then a string; any further elements are
            // ignored.
            if (numberAndText == null || numberAndText.Length < 2 || numberAndText[0].GetType() != typeof(int) || numberAndText[1].GetType() != typeof(string))
                return Binding.DoNothing;

            return (int)value == (int)numberAndText[0] ? numberAndText[1]: value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(string))
                return Binding.DoNothing;

            if (parameter == null || parameter.GetType() != typeof(object[]))
                return Binding.DoNothing;

            var numberAndText = (object[])parameter;

            if (numberAndText == null || numberAndText.Length < 2 || numberAndText[0].GetType() != typeof(int) || numberAndText[1].GetType() != typeof(string))
                return Binding.DoNothing;

            // Any text that does not parse as an int, including the label itself (for example
            // "Auto"), maps back to the chosen number; "12" gives 12.
            return int.TryParse((string)value, out var returnVal)
                ? returnVal
                : (int)numberAndText[0];
        }
    }
}
